// Stand-in for the CAD program that loads the plug-in: it opens the drawing named on the command line (or a new
// one), loads the plug-in assemblies named there, calls Initialize, then runs the commands read from standard input.
// Its own commands are SAVEAS <file> and QUIT.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;

namespace CadHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string drawing = args.FirstOrDefault(a => !a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase));
            if (drawing == null) Application.DocumentManager.New();
            else Application.DocumentManager.Open(drawing, false);

            var instances = new Dictionary<Type, object>();
            object Instance(Type t) => instances.TryGetValue(t, out object o) ? o : instances[t] = Activator.CreateInstance(t, true);
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (string plugin in args.Where(a => a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
                foreach (Type t in Assembly.LoadFrom(plugin).GetTypes())
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        foreach (CommandMethodAttribute c in m.GetCustomAttributes<CommandMethodAttribute>())
                            commands[c.GlobalName] = m;
                    if (typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract)
                        ((IExtensionApplication)Instance(t)).Initialize();
                }

            while (true)
            {
                System.Windows.Forms.Application.DoEvents();
                Console.Write("\nCommand: ");
                string line = Console.In.ReadLine();
                if (line == null) break;
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    if (words[0].Equals("QUIT", StringComparison.OrdinalIgnoreCase)) break;
                    if (words[0].Equals("SAVEAS", StringComparison.OrdinalIgnoreCase))
                        Application.DocumentManager.MdiActiveDocument.Database.SaveAs(line.Trim().Substring(6).Trim(), DwgVersion.AC1032);
                    else if (commands.TryGetValue(words[0], out MethodInfo m))
                        m.Invoke(m.IsStatic ? null : Instance(m.DeclaringType), m.GetParameters().Select((p, i) => (object)(i + 1 < words.Length ? words[i + 1] : "")).ToArray());
                    else
                        Console.Write("\nUnknown command \"" + words[0] + "\".");
                }
                catch (System.Exception e)
                {
                    Console.Write("\n" + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
                }
            }
            foreach (IExtensionApplication app in instances.Values.OfType<IExtensionApplication>()) app.Terminate();
            return 0;
        }
    }
}
