/*
 * Drives PalettePlugin through the AutoCAD stub. The tests set the shared active document, pump
 * the WinForms loop so idle handlers run, find the palette among open forms by its title, and
 * capture the command strings and messages printed to standard output. Each test first sets the
 * document state it relies on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Xunit;
using Acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Ixteno.Ixvinia.Tests;

public class PalettePluginTests
{
    /// <summary>
    /// The macro is expected in the plug-in assembly's folder, and the export tests compare output
    /// against the command built from this path.
    /// </summary>
    static readonly string Macro = Path.Combine(Path.GetDirectoryName(typeof(PalettePlugin).Assembly.Location)!, "ID_IXVINIA.dvb");

    static Form? Palette() => Application.OpenForms.Cast<Form>().SingleOrDefault(form => form.Text == "ИД ЦОДД");

    /// <summary>Runs a modal message loop until its first idle has been raised.</summary>
    static void RunToIdle()
    {
        using var loop = new Form { ShowInTaskbar = false };
        EventHandler? end = null;
        // The handler unhooks itself before ending the loop, so later idles in other loops never
        // reach it or the disposed form.
        end = (_, _) => { Application.Idle -= end; loop.DialogResult = DialogResult.OK; };
        Application.Idle += end;
        loop.ShowDialog();
    }

    static string Output(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void PaletteOpensOnceADrawingIsActiveAndCommandShowsItAgain()
    {
        // Closing only hides the palette, so the test starts from a hidden palette and no drawing,
        // and the first idle shows that nothing opens without one.
        Palette()?.Close();
        Acad.DocumentManager.MdiActiveDocument = null;
        var plugin = new PalettePlugin();
        plugin.Initialize();
        try
        {
            RunToIdle();
            Assert.False(Palette()?.Visible ?? false);
            Acad.DocumentManager.MdiActiveDocument = new Document();
            RunToIdle();
            var palette = Palette()!;
            Assert.True(palette.Visible);
            palette.Close();
            Assert.False(palette.Visible);
            PalettePlugin.ShowPalette();
            Assert.Same(palette, Palette());
            Assert.True(palette.Visible);
        }
        finally { plugin.Terminate(); }
    }

    [Fact]
    public void ExportQueuesTheMacroBesideThePlugin()
    {
        Acad.DocumentManager.MdiActiveDocument = new Document();
        Assert.Equal(MacroCommand.Create(Macro), Output(PalettePlugin.ExportPipes));
    }

    [Fact]
    public void ExportRefusesWithoutADrawingOrTheMacroFile()
    {
        Acad.DocumentManager.MdiActiveDocument = null;
        Assert.StartsWith("Сначала откройте чертёж", Output(PalettePlugin.ExportPipes));
        Acad.DocumentManager.MdiActiveDocument = new Document();
        File.Move(Macro, Macro + ".away");
        try { Assert.StartsWith("Не найден ID_IXVINIA.dvb", Output(PalettePlugin.ExportPipes)); }
        finally { File.Move(Macro + ".away", Macro); }
    }

    [Fact]
    public void PaletteButtonQueuesTheMacro()
    {
        Acad.DocumentManager.MdiActiveDocument = new Document();
        PalettePlugin.ShowPalette();
        var button = Palette()!.Controls[0].Controls.OfType<Button>().Single();
        Assert.Equal(MacroCommand.Create(Macro), Output(button.PerformClick));
    }
}
