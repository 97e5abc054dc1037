/*
 * Checks how OfficeSuiteApplications maps module names to Modules values and executables. Current
 * names match regardless of case, older names go through GetModuleByLegacyName, and unknown names
 * throw ArgumentException from the Get methods but make TryGetModule return false, null included.
 * Every Modules value must have an executable file name.
 */
using QuareFen.Modules;
using Xunit;

namespace MiraLor.Tests
{
    public class ModulesTests
    {
        [Fact]
        public void ModuleNames_MapToModulesAndExecutables()
        {
            var applications = new OfficeSuiteApplications();

            Assert.Equal(Modules.Documents, applications.GetModule(OfficeSuiteApplications.DocumentsName.ToUpperInvariant()));
            Assert.Equal(Modules.PdfExtra, applications.GetModule("mobipdfdocument"));
            Assert.Throws<ArgumentException>(() => applications.GetModule("Unknown"));
            Assert.Equal(Modules.Sheets, applications.GetModuleByLegacyName("SHEETS"));
            Assert.Throws<ArgumentException>(() => applications.GetModuleByLegacyName("mail"));
            Assert.False(applications.TryGetModule("Unknown", out _));
            Assert.False(applications.TryGetModule(null, out _));
            Assert.True(applications.TryGetModule("MobiSlides", out var module));
            Assert.Equal(Modules.Slides, module);
            Assert.All(Enum.GetValues<Modules>(), value => Assert.NotNull(OfficeSuiteApplications.GetExeFileName(value)));
            Assert.Equal(OfficeSuiteApplications.PDFExtraExe, OfficeSuiteApplications.GetExeFileName(Modules.PdfExtra));
        }
    }
}
