// Plays Windows Installer for the add-in's setup helper: it builds the custom action's Context from the
// /key=value arguments, as the installer does from the custom action data, and runs the actions named
// (install, uninstall) in order, in one process, printing the User policy level's code groups after each.
// Mono can neither save its own default policy levels nor read back one it saved, so the host first writes a
// minimal User level (FullTrust, and a root group All_Code) to <ApplicationData>/mono/security.config, and the
// same level for the Enterprise and Machine levels where Mono has no file for them yet (beside machine.config).
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Policy;
using CRMDocumentationSetupHelper;

namespace SetupHost
{
    public static class Program
    {
        const string MinimalLevel =
            "<configuration><mscorlib><security><policy><PolicyLevel version=\"1\">" +
            "<NamedPermissionSets><PermissionSet class=\"NamedPermissionSet\" version=\"1\" Unrestricted=\"true\" Name=\"FullTrust\"/></NamedPermissionSets>" +
            "<CodeGroup class=\"UnionCodeGroup\" version=\"1\" PermissionSetName=\"FullTrust\" Name=\"All_Code\">" +
            "<IMembershipCondition class=\"AllMembershipCondition\" version=\"1\"/></CodeGroup>" +
            "</PolicyLevel></policy></security></mscorlib></configuration>";

        static int Main(string[] args)
        {
            WritePolicyLevels();
            var action = CustomAction(args.Where(a => a.StartsWith("/")));
            foreach (string name in args.Where(a => !a.StartsWith("/")))
            {
                if (name == "install")
                {
                    action.Install(new Hashtable());
                }
                else if (name == "uninstall")
                {
                    action.Uninstall(new Hashtable());
                }
                else
                {
                    Console.Error.WriteLine("Unknown action \"" + name + "\": install or uninstall");
                    return 1;
                }
                Console.WriteLine("After " + name + ", the User level's code groups:");
                foreach (CodeGroup group in User().RootCodeGroup.Children)
                {
                    Console.WriteLine("  " + group.Name + "  " + group.MembershipCondition + "  " + group.PermissionSetName);
                }
            }
            return 0;
        }

        public static void WritePolicyLevels()
        {
            string user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "mono");
            Directory.CreateDirectory(user);
            File.WriteAllText(Path.Combine(user, "security.config"), MinimalLevel);
            string machine = Path.GetDirectoryName(RuntimeEnvironment.SystemConfigurationFile);
            foreach (string file in new[] { "enterprisesec.config", "security.config" })
            {
                if (!File.Exists(Path.Combine(machine, file)))
                {
                    File.WriteAllText(Path.Combine(machine, file), MinimalLevel);
                }
            }
        }

        // Each /key=value argument becomes Context.Parameters[key].
        public static SecurityCustomAction CustomAction(IEnumerable arguments)
        {
            var action = new SecurityCustomAction { Context = new InstallContext() };
            foreach (string argument in arguments)
            {
                int equals = argument.IndexOf('=');
                action.Context.Parameters[argument.Substring(1, equals - 1)] = argument.Substring(equals + 1);
            }
            return action;
        }

        public static PolicyLevel User()
        {
            IEnumerator levels = SecurityManager.PolicyHierarchy();
            while (levels.MoveNext())
            {
                if (((PolicyLevel)levels.Current).Label == "User")
                {
                    return (PolicyLevel)levels.Current;
                }
            }
            return null;
        }
    }
}
