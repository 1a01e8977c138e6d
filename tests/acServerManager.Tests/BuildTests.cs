using System.IO;
using System.Reflection;
using acServerManager.Models;
using acServerManager.Properties;
using Xunit;

namespace acServerManager.Tests
{
    public class BuildTests
    {
        // App.CurrentDomain_AssemblyResolve asks for "<exe name>.Resources.<assembly name>.dll".
        [Theory]
        [InlineData("INIFileParser")]
        [InlineData("Newtonsoft.Json")]
        public void exeCarriesTheDllsItResolves(string name)
        {
            Assembly exe = typeof(ServerModel).Assembly;
            using (Stream stream = exe.GetManifestResourceStream(exe.GetName().Name + ".Resources." + name + ".dll"))
            {
                Assert.NotNull(stream);
                byte[] block = new byte[stream.Length];
                stream.Read(block, 0, block.Length);
                Assert.Equal(name, Assembly.Load(block).GetName().Name);
            }
        }

        [Fact]
        public void windowStateIsKeptBetweenRuns()
        {
            Settings.Default.WinStatus = 1;
            Settings.Default.WinWidth = 1000;
            Settings.Default.Save();
            Settings.Default.WinStatus = 0;
            Settings.Default.Reload();
            Assert.Equal(1, Settings.Default.WinStatus);
            Assert.Equal(1000, Settings.Default.WinWidth);
            Settings.Default.Reset();
        }
    }
}
