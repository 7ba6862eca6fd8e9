// Stand-in for Word and Excel, the programs that load the add-in: `register` and `unregister` run the
// add-in's [ComRegisterFunction] and [ComUnregisterFunction] as registration does; `word` and `excel`
// load it as the add-in framework's loader does and read the user's commands (see Host.Help).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace OfficeHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "register":
                case "unregister":
                    Console.WriteLine(Register(args[0] == "register"));
                    return 0;
                case "word":
                case "excel":
                    var host = Host.Create(args.ElementAtOrDefault(1), out _);
                    Console.WriteLine(host.Load(args[0]));
                    string line;
                    do
                    {
                        // The end of the input closes the host as quit does.
                        line = Console.ReadLine() ?? "quit";
                        Console.WriteLine(host.Run(line));
                    }
                    while (line.Trim() != "quit");

                    return 0;
                default:
                    Console.Error.WriteLine("usage: OfficeHost.exe register | unregister | word [config] | excel [config]");
                    return 2;
            }
        }

        /// <summary>
        /// Calls every registration function of the add-in's assembly with its type, as regasm does.
        /// </summary>
        public static string Register(bool register)
        {
            var attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            var called = new List<string>();
            foreach (var type in Assembly.LoadFrom(Host.AddinPath).GetExportedTypes())
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.IsDefined(attribute, false)))
                {
                    method.Invoke(null, new object[] { type });
                    called.Add(type.FullName);
                }
            }

            return (register ? "registered " : "unregistered ") + string.Join(", ", called);
        }
    }
}
