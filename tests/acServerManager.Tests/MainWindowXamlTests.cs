using acServerManager.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace acServerManager.Tests
{
    public class MainWindowXamlTests
    {
        private static readonly XNamespace xamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        // control name and the ServerModel property it must be bound to
        private static readonly string[] joins =
        {
            "txtServerName=ServerName", "txtServerPassword=ServerPsw", "txtServerAdmin=AdminPsw",
            "cbPickUpMode=PickUpMode", "cbLockedEntry=LockedEntry", "cbLoopMode=LoopMode",
            "cbShowOnLobby=ShowOnLobby", "txtResultScreen=ResultScreen", "txtUDPPort=UDPPort",
            "txtTCPPort=TCPPort", "txtHTTPPort=HTTPPort", "txtPacketHZ=PacketHZ",
            "cmbThreads=ThreadValues", "cmbThreads=Threads", "cbBWOptimizer=BWOptimizer",
            "txtKickVoteQuorum=KickVoteQuorum", "txtSessionVoteQuorum=SessionVoteQuorum",
            "txtVoteQuorumDuration=VoteQuorumDuration", "cmbBlackList=BlackListValues",
            "cmbBlackList=BlackList", "txtMaxCollisions=MaxCollisions",
            "cmbABSAllowed=ABSAllowedValues", "cmbABSAllowed=ABSAllowed",
            "cmbTCAllowed=TCAllowedValues", "cmbTCAllowed=TCAllowed", "cbStability=Stability",
            "cbAutoClutch=AutoClutch", "cbTireBlankets=TireBlankets", "cbForceMirror=ForceMirror",
            "txtFuelRate=FuelRate", "txtDamageRate=DamageRate", "txtTireWearRate=TireWearRate",
            "cmbAllowedTires=AllowedTiresValues", "cmbAllowedTires=AllowedTires",
            "txtMaxBallast=MaxBallast", "cmbFalseStart=JumpStartValues", "cmbFalseStart=JumpStart",
            "cbDisableGasCut=DisableGasCut", "cbDynTrk=DynTrk", "txtDynTrkStart=DynTrkStart",
            "txtDynTrkRandom=DynTrkRandom", "txtDynTrkTransf=DynTrkTransf", "txtDynTrkLap=DynTrkLap",
            "cbBooking=Booking", "txtBookingTime=BookingTime", "cbPractice=Practice",
            "txtPracticeTime=PracticeTime", "cbPracticeLock=PracticeOpen", "cbQualify=Qualify",
            "txtQualifyTime=QualifyTime", "cbQualifyLock=QualifyOpen", "txtQualPerc=QualPerc",
            "cbRace=Race", "cbExtraLap=RaceExtraLap", "txtRaceLap=RaceLap",
            "txtRaceTime=TimedRaceTime", "txtRaceOverTime=RaceOverTime",
            "txtRaceWaitTime=RaceWaitTime", "cmbRaceOpen=RaceOpenValues", "cmbRaceOpen=RaceOpen",
            "txtReversedGrid=ReversedGrid", "txtMandatoryPitStart=MandatoryPitStart",
            "txtMandatoryPitEnd=MandatoryPitEnd", "sliSunAngle=SunAngle", "txtSunAngle=RaceTime",
            "txtTimeOfDayMult=TimeOfDayMult", "sliMaxClients=MaxClients",
            "txtMaxClients=MaxClients", "txtBandwidth=BandWidth",
            "txtPlugIn=UDP_PluginLocalPort", "txtPlugIn2=UDP_PluginAddress",
            "txtPlugIn4=AuthPluginAddress", "cbIsHTTPS=IsHTTPS",
            "cmbConsoleType=ConsoleTypeValues", "cmbConsoleType=ConsoleType", "cbIsLinux=IsLinux",
            "lstTyres=TyresValues"
        };

        [Fact]
        public void bindingsNameServerModelProperties()
        {
            var missing = new List<string>();
            foreach (XElement element in windowElements())
            {
                foreach (string path in bindingPaths(element))
                {
                    string first = path.Split('.')[0];
                    if (typeof(ServerModel).GetProperty(first) == null)
                        missing.Add(nameOf(element) + ": " + path);
                }
            }
            Assert.Empty(missing);
        }

        [Fact]
        public void fieldsAreBoundToTheirProperties()
        {
            var elements = windowElements().Where(e => e.Attribute(xamlNs + "Name") != null)
                .ToDictionary(e => e.Attribute(xamlNs + "Name").Value);
            var unbound = new List<string>();
            foreach (string join in joins)
            {
                string[] parts = join.Split('=');
                XElement element;
                if (!elements.TryGetValue(parts[0], out element) || !bindingPaths(element).Contains(parts[1]))
                    unbound.Add(join);
            }
            Assert.Empty(unbound);
        }

        // elements of the window itself, not of a template or style
        private static IEnumerable<XElement> windowElements()
        {
            XDocument doc = XDocument.Load(findXaml());
            return doc.Root.DescendantsAndSelf().Where(e => !e.Ancestors().Any(a =>
                a.Name.LocalName == "DataTemplate" || a.Name.LocalName == "Style" || a.Name.LocalName.EndsWith(".ItemTemplate")));
        }

        // paths of the bindings on an element, leaving out ElementName and RelativeSource ones
        private static IEnumerable<string> bindingPaths(XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                string value = attribute.Value.Trim();
                if (!value.StartsWith("{Binding") || value.Contains("ElementName=") || value.Contains("RelativeSource"))
                    continue;
                string path = "";
                foreach (string part in value.Substring(8).TrimEnd('}').Split(','))
                {
                    string p = part.Trim();
                    if (p.StartsWith("Path="))
                        path = p.Substring(5).Trim();
                    else if (p != "" && !p.Contains("="))
                        path = p;
                }
                if (path != "")
                    yield return path;
            }
        }

        private static string nameOf(XElement element)
        {
            XAttribute name = element.Attribute(xamlNs + "Name");
            return name != null ? name.Value : element.Name.LocalName;
        }

        private static string findXaml()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null)
            {
                string file = Path.Combine(dir.FullName, "src", "MainWindow.xaml");
                if (File.Exists(file))
                    return file;
                dir = dir.Parent;
            }
            throw new FileNotFoundException("src/MainWindow.xaml not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
