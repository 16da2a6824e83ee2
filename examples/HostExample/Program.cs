// Example: does what Revit or AutoCAD does with the add-in, on the stand-ins, then runs one command.
//   HostExample revit Navigator|About|Help|Mail|License
//   HostExample acad MX_PALETTE|MX_ABOUT|MX_HELP|MX_MAIL|MX_LICENSE
using System;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.RevitEntryPoint;
using Daldevik.RevitEntryPoint.Commands;

namespace HostExample
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "revit")
                return RunRevit(args[1]);
            if (args.Length == 2 && args[0] == "acad")
                return RunAcad(args[1]);
            Console.WriteLine("usage: HostExample revit Navigator|About|Help|Mail|License");
            Console.WriteLine("       HostExample acad MX_PALETTE|MX_ABOUT|MX_HELP|MX_MAIL|MX_LICENSE");
            return 2;
        }

        /// <summary>Revit's part: start the add-in, raise the first Idling, run a ribbon command.</summary>
        public static int RunRevit(string command)
        {
            var uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application("2024"));
            var ucApp = new UIControlledApplication(uiApp);
            var addin = new ThisApplication();
            Step("OnStartup", () => Console.WriteLine("OnStartup: " + addin.OnStartup(ucApp)));
            Step("Idling", ucApp.RaiseIdling);
            foreach (string tab in uiApp.RibbonTabNames)
                foreach (RibbonPanel panel in uiApp.GetRibbonPanels(tab))
                {
                    foreach (RibbonItem item in panel.GetItems())
                        Console.WriteLine("Ribbon: " + tab + " / " + panel.Name + " / " + item.Name);
                    foreach (var stack in panel.StackedGroups)
                        Console.WriteLine("Ribbon: " + tab + " / " + panel.Name + " / stacked: " + string.Join(", ", stack.Select(i => i.Name)));
                }
            // The ribbon names the command classes; the same classes are taken here, so a command
            // runs even where the ribbon could not be built (its icons need WPF).
            Type type = new[] { typeof(NavigatorCommand), typeof(AboutCommand), typeof(HelpCommand), typeof(MailCommand), typeof(LicenceCommand) }
                .FirstOrDefault(t => t.Name.StartsWith(command.Replace("License", "Licence"), StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                Console.WriteLine("Unknown command: " + command);
                return 2;
            }
            var result = Result.Failed;
            Step(command, () =>
            {
                string message = null;
                result = ((IExternalCommand)Activator.CreateInstance(type)).Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                Console.WriteLine(command + ": " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
            });
            // Revit goes idle again: what the add-in asked of it through its external event runs now.
            Step("Idling", uiApp.RaiseIdling);
            return result == Result.Succeeded ? 0 : 1;
        }

        /// <summary>AutoCAD's part: initialize the plug-in, run a [CommandMethod] by its name.</summary>
        public static int RunAcad(string command)
        {
            Step("Initialize", ((IExtensionApplication)new Daldevik.Acad.MyPlugin()).Initialize);
            MethodInfo method = typeof(Daldevik.Acad.MyCommands).GetMethods()
                .FirstOrDefault(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == command);
            if (method == null)
            {
                Console.WriteLine("Unknown command: " + command);
                return 2;
            }
            return Step(command, () => method.Invoke(null, null)) ? 0 : 1;
        }

        /// <summary>
        /// Runs one step of the host. Under Mono a step whose code names WPF types cannot even start
        /// (WPF is missing there); that is printed and the host goes on, as a host would.
        /// </summary>
        static bool Step(string name, Action action)
        {
            try
            {
                action();
                Console.WriteLine(name + ": done");
                return true;
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine(name + ": stopped: " + inner.GetType().Name + ": " + inner.Message);
                return false;
            }
        }
    }
}
