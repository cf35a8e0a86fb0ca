/*
 * Checks MacroCommand.Create, which turns a .dvb path into a VBARUN command string with forward
 * slashes and refuses, with ArgumentException, a blank path or one holding a quote or a newline.
 */
using System;
using Xunit;

namespace Ixteno.Ixvinia.Tests;

public class MacroCommandTests
{
    [Fact]
    public void CreateRunsTheExportMacroWithForwardSlashes() =>
        Assert.Equal("\x03\x03_.-VBARUN \"C:/Program Files/Ixvinia/ID_IXVINIA.dvb!modIdExport.ExportPipesForIdActs\"\n",
            MacroCommand.Create(@"C:\Program Files\Ixvinia\ID_IXVINIA.dvb"));

    [Fact]
    public void CreateRefusesPathsThatWouldBreakTheCommand()
    {
        Assert.Throws<ArgumentException>(() => MacroCommand.Create(" "));
        Assert.Throws<ArgumentException>(() => MacroCommand.Create("C:\\a\"b.dvb"));
        Assert.Throws<ArgumentException>(() => MacroCommand.Create("C:\\a\nb.dvb"));
    }
}
