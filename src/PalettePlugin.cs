/*
 * Puts a dockable palette into AutoCAD whose button starts the pipe export macro in the active
 * drawing. On load, a handler on the application's Idle event waits until a drawing is open, then
 * unhooks itself and shows the palette. The palette is built on first use and kept in a static
 * field, so later calls only make it visible. The CODDPIPESEXPORT command and the palette button
 * both find the .dvb project next to the plugin assembly and queue the text built by MacroCommand
 * on the active document.
 */
using System;
using System.IO;
using System.Diagnostics;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System.Drawing;
using System.Windows.Forms;

namespace Ixteno.Ixvinia;

public sealed class PalettePlugin : Autodesk.AutoCAD.Runtime.IExtensionApplication
{
    /// <summary>
    /// A fixed GUID lets AutoCAD recognise this palette set across sessions and restore its saved
    /// docking and size.
    /// </summary>
    static readonly Guid PaletteId = new("05B70A0B-BB65-46BE-B37B-8262CB042427");
    /// <summary>
    /// Null until the first ShowPalette call creates it. After that it is reused, so at most one
    /// palette set exists.
    /// </summary>
    static PaletteSet? palette;

    public void Initialize() => Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += OpenWhenDrawingReady;

    public void Terminate() => Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= OpenWhenDrawingReady;

    /// <summary>
    /// Idle fires repeatedly. The handler returns until a document is active, then detaches before
    /// showing the palette, so it acts once even if showing fails.
    /// </summary>
    static void OpenWhenDrawingReady(object? sender, EventArgs args)
    {
        if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument == null)
            return;
        Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= OpenWhenDrawingReady;
        try { ShowPalette(); }
        catch (System.Exception ex)
        {
            // The failure goes to the active document's command line, with the command name so the
            // user can retry by hand.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                "\nИД ЦОДД: не удалось открыть палитру: " + ex.Message + "\nКоманда: CODDPALETTE\n");
        }
    }

    /// <summary>
    /// The Session flag runs the command in application context rather than within one document.
    /// </summary>
    [CommandMethod("CODDPALETTE", CommandFlags.Session)]
    public static void ShowPalette()
    {
        if (palette == null)
        {
            palette = new PaletteSet("ИД ЦОДД", PaletteId)
            {
                Style = PaletteSetStyles.ShowPropertiesMenu |
                        PaletteSetStyles.ShowAutoHideButton |
                        PaletteSetStyles.ShowCloseButton,
                MinimumSize = new Size(270, 240),
                Size = new Size(320, 280),
                KeepFocus = false
            };
            palette.Add("Трубы", BuildContent());
        }
        // Visible is set on every call, so the command also brings back a palette the user closed.
        palette.Visible = true;
    }

    [CommandMethod("CODDPIPESEXPORT")]
    public static void ExportPipes()
    {
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        if (doc == null)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(
                "Сначала откройте чертёж с выносками труб.");
            return;
        }
        // The plugin DLL and the .dvb must be installed in the same folder for the project to be
        // found.
        var dir = Path.GetDirectoryName(typeof(PalettePlugin).Assembly.Location)!;
        var macro = Path.Combine(dir, "ID_IXVINIA.dvb");
        if (!File.Exists(macro))
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(
                "Не найден ID_IXVINIA.dvb. Повторно установите палитру ИД ЦОДД.");
            return;
        }
        // Queues the text on the document's command line, so the macro runs after this method
        // returns. The arguments activate the document and turn off echo.
        doc.SendStringToExecute(MacroCommand.Create(macro), true, false, false);
    }

    /// <summary>
    /// One column with six fixed-height rows. Controls fill the rows in the order they are added:
    /// title, hint, button, note, link, requirements.
    /// </summary>
    static Control BuildContent()
    {
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(16),
            ColumnCount = 1,
            RowCount = 6,
            BackColor = Color.FromArgb(245, 247, 250),
            AutoScroll = true,
            Font = new Font("Segoe UI", 9F)
        };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // Row heights in pixels, one per control. A control added here also needs another height
        // and a higher RowCount.
        foreach (var height in new[] { 34, 52, 48, 48, 32, 30 })
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, height));

        layout.Controls.Add(new Label
        {
            Text = "Выгрузка труб",
            Dock = DockStyle.Fill,
            Font = new Font("Segoe UI", 12, FontStyle.Bold),
            ForeColor = Color.FromArgb(23, 25, 29)
        });
        layout.Controls.Add(new Label
        {
            Text = "Нажмите кнопку, затем выберите выноски с трубами в чертеже.",
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(70, 80, 95)
        });

        var button = new Button
        {
            Text = "Выгрузить трубы в Excel",
            AccessibleName = "Выгрузить трубы в Excel",
            Dock = DockStyle.Fill,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(6, 102, 206),
            ForeColor = Color.White,
            Margin = new Padding(0, 0, 0, 8),
            Cursor = Cursors.Hand,
            Font = new Font("Segoe UI", 9, FontStyle.Bold),
            UseVisualStyleBackColor = false
        };
        button.FlatAppearance.BorderSize = 0;
        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(5, 84, 173);
        // Calls the same method as the export command directly, without going through the command
        // line.
        button.Click += (_, _) => ExportPipes();
        layout.Controls.Add(button);

        layout.Controls.Add(new Label
        {
            Text = "Сохранённый Excel загрузите на сайте в разделе импорта труб.",
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(70, 80, 95)
        });

        var link = new LinkLabel
        {
            Text = "Открыть сайт ИД ЦОДД",
            Dock = DockStyle.Fill
        };
        link.LinkClicked += (_, _) =>
        {
            // If the shell cannot open the browser, the address is shown in an alert instead.
            try { Process.Start(new ProcessStartInfo("https://portal.example/") { UseShellExecute = true }); }
            catch (System.Exception) { Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Адрес сайта: https://portal.example/"); }
        };
        layout.Controls.Add(link);

        layout.Controls.Add(new Label
        {
            Text = "AutoCAD 2025 · VBA Enabler · Microsoft Excel",
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(89, 98, 112),
            Font = new Font("Segoe UI", 8F)
        });
        return layout;
    }
}
