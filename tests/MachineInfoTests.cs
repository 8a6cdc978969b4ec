using System;
using System.IO;
using libTMachInfo;
using TMachInfo;
using Xunit;
using RC = libTMachInfo.CMachInfo.ReturnCode;
using static Tests.ServiceFixture;

namespace Tests
{
    /// <summary>The machine-information commands, through CProcCmd as the engine calls it.</summary>
    public class MachineInfoTests : TestEnv
    {
        const string S_UPDATES = @"SOFTWARE\Solvimex\TSU\Updates";

        /// <summary>
        /// Fails the test unless the command reports Success, so the empty answers below are
        /// successes, not errors.
        /// </summary>
        public static string[] Proc(string sCmd, params string[] sParams)
        {
            RC rc;
            string[] sValues = ProcCmd(out rc, sCmd, sParams);
            Assert.Equal(RC.Success, rc);
            return sValues;
        }

        static string Device(string sVar, string sContent)
        {
            string sPath = sContent == null ? null : Path.Combine(s_sDir, sVar);
            if (sPath != null) File.WriteAllText(sPath, sContent);
            Environment.SetEnvironmentVariable(sVar, sPath);
            return sPath;
        }

        [Fact]
        public void WmiQueriesAnswerFromTheGatheredXml()
        {
            Assert.Equal(new[] { "CPU One", "CPU Two" }, Proc("GetValuesWMI", "/SysInfoWMI/Win32_Processor/Name"));
            Assert.Equal(new[] { "CPU One" }, Proc("GetValueWMI", "/SysInfoWMI/Win32_Processor/Name"));
            Assert.Equal(new[] { "True" }, Proc("GetValueWMI", "/SysInfoWMI/Win32_Processor/Name/@key"));
            Assert.Equal(new[] { "PSK1JE-0HU00LEN", "other" }, Proc("GetValuesWMI", "/SysInfoWMI/Win32_ComputerSystem/OEMStringArray/String"));
            // A property that is not there gives one empty string, not a failure; so does a
            // malformed XPath.
            Assert.Equal(new[] { "" }, Proc("GetValueWMI", "/SysInfoWMI/Win32_Processor/Caption"));
            Assert.Equal(new[] { "" }, Proc("GetValuesWMI", "not an xpath ]["));
        }

        [Fact]
        public void RegionComesFromWmiThenFromTheSavedPartNumber()
        {
            SetHklm(@"Software\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState", "IMAGE_STATE_UNDEPLOYABLE");
            // An empty saved part number makes the region come from WMI.
            SetHklm(Fixed(S_UPDATES), "sOemPartNumber", "");
            Assert.Equal(new[] { "TRO" }, Proc("Region"));
            Assert.Equal("", GetHklm(Fixed(S_UPDATES), "sOemPartNumber")); // audit mode: not saved

            SetHklm(@"Software\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState", "IMAGE_STATE_COMPLETE");
            Assert.Equal(new[] { "TRO" }, Proc("Region"));
            Assert.Equal("PSK1JE-0HU00LEN", GetHklm(Fixed(S_UPDATES), "sOemPartNumber"));

            // JJ gives TJPN; an unknown or too short code falls back to TAIS.
            foreach (string[] pair in new[] { new[] { "PSK1JJ-0HU00LEN", "TJPN" }, new[] { "PSK1JX-0", "TAIS" }, new[] { "PSK1", "TAIS" } })
            {
                SetHklm(Fixed(S_UPDATES), "sOemPartNumber", pair[0]);
                Assert.Equal(new[] { pair[1] }, Proc("Region"));
            }
            // Left empty again so other tests look up the region from WMI.
            SetHklm(Fixed(S_UPDATES), "sOemPartNumber", "");
        }

        [Fact]
        public void PartNumberIsTakenOutOfTheOemString()
        {
            Assert.Equal("PSK1JE-0HU00LEN", CMachInfo.ExtractPartNumFromOemString("PSK1JE-0HU00LEN"));
            Assert.Equal("PSK1JE-0HU00LEN", CMachInfo.ExtractPartNumFromOemString("Part PSK1JE-0HU00LEN, rev 2"));
            Assert.Equal("", CMachInfo.ExtractPartNumFromOemString("no part number here"));
            Assert.Equal("", CMachInfo.ExtractPartNumFromOemString(null));
        }

        [Fact]
        public void FirstBootDateFromBiosThenFbdSysThenDefault()
        {
            string sWin = Path.Combine(s_sDir, "win");
            Directory.CreateDirectory(Path.Combine(sWin, "SysWOW64", "Drivers"));
            // The date is the text before '#'.
            File.WriteAllText(Path.Combine(sWin, "SysWOW64", "Drivers", "fbd.sys"), "2011-05-06#written at first boot\n");
            Environment.SetEnvironmentVariable("windir", sWin);
            try
            {
                Device("TSU_TVALZ_DEVICE", "009F=5066\n");
                Assert.Equal(new[] { "2010-01-19" }, Proc("Date.FirstBoot"));
                // Without the device, fbd.sys under windir is next; with neither, the default
                // 2001-01-01.
                Device("TSU_TVALZ_DEVICE", null);
                Assert.Equal(new[] { "2011-05-06" }, Proc("Date.FirstBoot"));
                Environment.SetEnvironmentVariable("windir", Path.Combine(s_sDir, "nowin"));
                Assert.Equal(new[] { "2001-01-01" }, Proc("Date.FirstBoot"));
            }
            finally
            {
                // Both are process-wide, so they are cleared even when an assertion fails.
                Environment.SetEnvironmentVariable("windir", null);
                Device("TSU_TVALZ_DEVICE", null);
            }
        }

        [Fact]
        public void BiosDateDecodingRejectsNoDateOddValuesAndOtherCalls()
        {
            // Year bits 0 (no date), bit 0 set, and a device that does not know the call.
            foreach (string sDevice in new[] { "009F=0066", "009F=5067", "00A0=5066" })
            {
                Device("TSU_TVALZ_DEVICE", sDevice);
                Assert.Equal(new[] { "2001-01-01" }, Proc("Date.FirstBoot"));
            }
            Device("TSU_TVALZ_DEVICE", "009F=7B3E");
            Assert.Equal(new[] { "2020-12-31" }, Proc("Date.FirstBoot"));
            Device("TSU_TVALZ_DEVICE", null);
        }

        [Fact]
        public void BatterySerialNumbersFromWmiAndAcpi()
        {
            Assert.Equal(new[] { "0042" }, Proc("Battery.SerialNum.WMI"));
            // One line per battery, fields split by ';', the serial trimmed of spaces.
            Device("TSU_BATTERY_DATA", "BatteryDeviceName=PA1;BatterySerialNumber= BAT-0001 \nBatterySerialNumber=BAT-0002\n");
            Assert.Equal(new[] { "BAT-0001" }, Proc("Battery.SerialNum.ACPI", "0"));
            Assert.Equal(new[] { "BAT-0002" }, Proc("Battery.SerialNum.ACPI", "1"));
            Assert.Equal(new[] { "BAT-0002" }, Proc("Battery.SerialNum.ACPI", "7")); // any other number means the second
            Device("TSU_BATTERY_DATA", "BatteryDeviceName=PA1\n");
            // A battery line without a serial number, and no data file at all, both give one empty
            // string.
            Assert.Equal(new[] { "" }, Proc("Battery.SerialNum.ACPI", "0"));
            Device("TSU_BATTERY_DATA", null);
            Assert.Equal(new[] { "" }, Proc("Battery.SerialNum.ACPI", "1"));
        }
    }
}
