// Stand-in for the Windows setup's installer host, which runs the setup's custom action after the files are laid
// out. Mono's installutil hands an installer no /name=value parameters, so this host does that part of it: it loads
// the assembly, makes each of its RunInstaller(true) installers with the parameters given in its InstallContext, and
// calls OnBeforeInstall, Install and OnAfterInstall on it. Usage: InstallHost ASSEMBLY /name=value …
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallHost
{
    class Program
    {
        static int Main(string[] Args)
        {
            foreach (Type Type in Assembly.LoadFrom(Args[0]).GetTypes())
            {
                RunInstallerAttribute Run = (RunInstallerAttribute)Attribute.GetCustomAttribute(Type, typeof(RunInstallerAttribute));
                if (!Type.IsSubclassOf(typeof(Installer)) || Run == null || !Run.RunInstaller) continue;
                Installer Installer = (Installer)Activator.CreateInstance(Type);
                Installer.Context = new InstallContext();
                foreach (string Argument in Args.Skip(1))
                {
                    string[] Pair = Argument.TrimStart('/', '-').Split(new char[] { '=' }, 2);
                    Installer.Context.Parameters[Pair[0]] = Pair.Length > 1 ? Pair[1] : "true";
                }
                IDictionary State = new Hashtable();
                Call(Installer, "OnBeforeInstall", State);
                Installer.Install(State);
                Call(Installer, "OnAfterInstall", State);
            }
            return 0;
        }

        static void Call(Installer Installer, string Name, IDictionary State)
        {
            typeof(Installer).GetMethod(Name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Installer, new object[] { State });
        }
    }
}
