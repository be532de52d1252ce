/*
 * Tests that WatsonSettings writes to and reads from four registry locations, merges them when no
 * location is given, treats values of the wrong kind or range as unset, and that DebugLog.Enabled
 * is stored in those settings. Every test uses the same PCHealth keys, so the assembly attribute
 * runs tests one at a time, and the constructor wipes those keys before each test so no test sees
 * another's values.
 */
using System;
using Microsoft.Win32;
using MS.ErrorReporting;
using MS.ErrorReporting.Log;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MS.ErrorReporting.Tests
{
    // test.runsettings points HOME and MONO_REGISTRY_PATH at a folder of the tests' own, so these
    // keys are not the real user's.
    public class WatsonSettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; the false
        /// argument makes deleting a tree that does not exist a no-op rather than an error.
        /// </summary>
        public WatsonSettingsTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Policies\\Microsoft\\PCHealth", false);
            Registry.CurrentUser.DeleteSubKeyTree("Software\\Microsoft\\PCHealth", false);
            Registry.LocalMachine.DeleteSubKeyTree("Software\\Policies\\Microsoft\\PCHealth", false);
            Registry.LocalMachine.DeleteSubKeyTree("Software\\Microsoft\\PCHealth", false);
        }

        [Theory]
        [InlineData(SettingsLocation.CurrentUserPolicy)]
        [InlineData(SettingsLocation.LocalMachinePolicy)]
        [InlineData(SettingsLocation.CurrentUserRegistry)]
        [InlineData(SettingsLocation.LocalMachineRegistry)]
        public void SaveThenGetSettingsRoundTripsEachLocation(SettingsLocation location)
        {
            WatsonSettings saved = new WatsonSettings();
            saved.NeverUpload = true;
            saved.Tracking = false;
            saved.MaxQueueSize = 12;
            saved.ReporteeName = "Contoso";
            saved.LaunchUrl = new Uri("http://reports.invalid/launch");
            saved.Save(location);

            WatsonSettings read = WatsonSettings.GetSettings(location);
            Assert.Equal(true, read.NeverUpload);
            Assert.Equal(false, read.Tracking);
            Assert.Equal(12, read.MaxQueueSize);
            Assert.Equal("Contoso", read.ReporteeName);
            Assert.Equal(new Uri("http://reports.invalid/launch"), read.LaunchUrl);
            // AlwaysReport and ExplainerUrl were never set on saved, so an unset property reads
            // back as null, not as a default value.
            Assert.Null(read.AlwaysReport);
            Assert.Null(read.ExplainerUrl);
        }

        [Fact]
        public void MergedSettingsTakeTheFirstLocationThatHoldsAValue()
        {
            // Traced against the asserts, VerboseLog comes from the user policy (true) over the
            // user registry (false), MaxQueueSize from the user registry (7) over the machine
            // registry (3), and ReporteeName from the machine policy over the machine registry.
            new WatsonSettings { VerboseLog = true }.Save(SettingsLocation.CurrentUserPolicy);
            new WatsonSettings { MaxQueueSize = 7, VerboseLog = false }.Save(SettingsLocation.CurrentUserRegistry);
            new WatsonSettings { MaxQueueSize = 3, ReporteeName = "Machine" }.Save(SettingsLocation.LocalMachineRegistry);
            new WatsonSettings { ReporteeName = "Policy" }.Save(SettingsLocation.LocalMachinePolicy);

            WatsonSettings merged = WatsonSettings.GetSettings();
            Assert.Equal(true, merged.VerboseLog);
            Assert.Equal(7, merged.MaxQueueSize);
            Assert.Equal("Policy", merged.ReporteeName);
            // BypassQueue is set in no location, so the merged value stays null.
            Assert.Null(merged.BypassQueue);
        }

        [Fact]
        public void ValuesOfTheWrongKindOrOutOfRangeReadAsUnset()
        {
            // Each value is written raw with a kind or content the reader rejects: 2 is out of
            // range, strings stand where numbers belong and a number where a string belongs, the
            // URL is relative, and the path is an ExpandString.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\PCHealth\\ErrorReporting\\DW"))
            {
                key.SetValue("DWAlwaysReport", 2);
                key.SetValue("DWBypassQueue", "1");
                key.SetValue("DWMaxQueueSize", "10");
                key.SetValue("DWReporteeName", 5);
                key.SetValue("DWExplainerURL", "not/absolute");
                key.SetValue("DWFileTreeRoot", "%TEMP%", RegistryValueKind.ExpandString);
            }

            WatsonSettings read = WatsonSettings.GetSettings(SettingsLocation.CurrentUserRegistry);
            Assert.Null(read.AlwaysReport);
            Assert.Null(read.BypassQueue);
            Assert.Null(read.MaxQueueSize);
            Assert.Null(read.ReporteeName);
            Assert.Null(read.ExplainerUrl);
            Assert.Null(read.FileTreeRoot);
            // Casting 9 gives a value outside the defined locations, and both reading and saving
            // reject it.
            Assert.Throws<ArgumentOutOfRangeException>(() => WatsonSettings.GetSettings((SettingsLocation)9));
            Assert.Throws<ArgumentOutOfRangeException>(() => read.Save((SettingsLocation)9));
        }

        [Fact]
        public void DebugLogEnabledIsKeptInTheUserPolicy()
        {
            new WatsonSettings { ReporteeName = "Kept" }.Save(SettingsLocation.CurrentUserPolicy);
            // The user policy key holds a ReporteeName but no VerboseLog, and Enabled reads false.
            Assert.False(DebugLog.Enabled);

            DebugLog.Enabled = true;
            Assert.True(DebugLog.Enabled);
            // Setting Enabled writes VerboseLog into the user policy without dropping the
            // ReporteeName saved there.
            WatsonSettings policy = WatsonSettings.GetSettings(SettingsLocation.CurrentUserPolicy);
            Assert.Equal(true, policy.VerboseLog);
            Assert.Equal("Kept", policy.ReporteeName);

            // The machine registry now holds true, yet Enabled reads false once it is set to
            // false, because the false in the user policy is what decides it.
            new WatsonSettings { VerboseLog = true }.Save(SettingsLocation.LocalMachineRegistry);
            DebugLog.Enabled = false;
            Assert.False(DebugLog.Enabled);
        }
    }
}
