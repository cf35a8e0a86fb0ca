// Stand-in for AutoCAD, which can't be had here: the few API types the plug-in calls, in the
// namespaces it names, and a small host (acad.exe) that loads the plug-in and runs its commands.
// It prints alerts, messages and queued commands on standard output instead of drawing them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>Raised on each idle of the WinForms message loop.</summary>
        public static event EventHandler Idle
        {
            add => System.Windows.Forms.Application.Idle += value;
            remove => System.Windows.Forms.Application.Idle -= value;
        }

        public static DocumentCollection DocumentManager { get; } = new();

        /// <summary>
        /// AutoCAD shows a modal alert box, but this stub only prints the message as a line.
        /// </summary>
        public static void ShowAlertDialog(string message) => Console.WriteLine(message);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class DocumentCollection
    {
        public Document? MdiActiveDocument { get; set; }
    }

    public sealed class Document
    {
        public Editor Editor { get; } = new();

        /// <summary>Prints the string that AutoCAD would run next.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) =>
            Console.Write(command);
    }

    public sealed class Editor
    {
        /// <summary>
        /// AutoCAD writes this to its command line, but the stub writes to standard output and adds
        /// no newline.
        /// </summary>
        public void WriteMessage(string message) => Console.Write(message);
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags { Modal = 0, Session = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// The flags argument is dropped, while AutoCAD's attribute keeps it in a Flags property.
        /// </summary>
        public CommandMethodAttribute(string globalName, CommandFlags flags = CommandFlags.Modal) => GlobalName = globalName;

        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles { ShowPropertiesMenu = 1, ShowAutoHideButton = 2, ShowCloseButton = 4 }

    /// <summary>A floating window titled by its name; closing it only hides it.</summary>
    public sealed class PaletteSet
    {
        readonly Form window;

        public PaletteSet(string name, Guid id)
        {
            window = new Form { Text = name, ShowInTaskbar = false };
            window.FormClosing += (_, args) => { args.Cancel = true; window.Hide(); };
        }

        public PaletteSetStyles Style { get; set; }
        public bool KeepFocus { get; set; }
        public Size Size { get => window.Size; set => window.Size = value; }
        public Size MinimumSize { get => window.MinimumSize; set => window.MinimumSize = value; }
        public bool Visible { get => window.Visible; set => window.Visible = value; }

        /// <summary>
        /// The name is ignored, while AutoCAD uses it as the title of the palette's tab.
        /// </summary>
        public void Add(string name, Control control) => window.Controls.Add(control);
    }
}

namespace Autodesk.AutoCAD
{
    static class Host
    {
        /// <summary>mono acad.exe path/to/Plugin.dll; then one command a line on standard input.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            var types = Assembly.LoadFrom(args[0]).GetTypes();
            var apps = types.Where(t => typeof(IExtensionApplication).IsAssignableFrom(t))
                .Select(t => (IExtensionApplication)Activator.CreateInstance(t)).ToList();
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var method in types.SelectMany(t => t.GetMethods()))
                if (method.GetCustomAttribute<CommandMethodAttribute>() is { } command)
                    commands[command.GlobalName] = method;
            apps.ForEach(app => app.Initialize());

            var ui = new Control();
            _ = ui.Handle;
            new Thread(() =>
            {
                string? line;
                while ((line = Console.ReadLine()) != null)
                    ui.Invoke(new Action(() => Run(line.Trim(), commands)));
                ui.Invoke(new Action(System.Windows.Forms.Application.ExitThread));
            }) { IsBackground = true }.Start();
            System.Windows.Forms.Application.Run();
            apps.ForEach(app => app.Terminate());
        }

        static void Run(string name, Dictionary<string, MethodInfo> commands)
        {
            if (commands.TryGetValue(name, out var method))
                method.Invoke(null, null);
            else if (name.Equals("NEW", StringComparison.OrdinalIgnoreCase))
                ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = new Document();
            else if (name.Equals("CLOSE", StringComparison.OrdinalIgnoreCase))
                ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = null;
            else if (name.Length > 0)
                Console.WriteLine($"Unknown command \"{name}\".");
        }
    }
}
