/*
 * Checks the setup helper's install and uninstall on a User policy level of the test's own:
 * XDG_CONFIG_HOME, where Mono puts ApplicationData, points at a fresh temp folder before
 * WritePolicyLevels writes the minimal levels there, and the User level's child code groups are
 * compared after each action.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Policy;
using Xunit;

namespace CRMDocumentation.Tests
{
    // The setup helper's custom action as the installer host runs it, on a User policy level of the test's own.
    public class SetupTests
    {
        [Fact]
        public void InstallGrantsTheFolderFullTrustAndUninstallTakesOnlyThatGroupAway()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            SetupHost.Program.WritePolicyLevels();
            PolicyLevel user = SetupHost.Program.User();
            // A same-named group for another URL exists beforehand, so uninstall has to remove
            // only the group for the installed path.
            user.RootCodeGroup.AddChild(new UnionCodeGroup(new UrlMembershipCondition("file:///elsewhere/*"),
                                                           new PolicyStatement(user.GetNamedPermissionSet("FullTrust"))) { Name = "CRMDocumentation" });
            var action = SetupHost.Program.CustomAction(new[] { "/path=file:///opt/CRMDocumentation/*", "/name=CRMDocumentation" });

            action.Install(new Hashtable());
            Assert.Equal(new[] { "CRMDocumentation Url - file:///elsewhere/* FullTrust", "CRMDocumentation Url - file:///opt/CRMDocumentation/* FullTrust" },
                         Groups());
            action.Uninstall(new Hashtable());
            Assert.Equal(new[] { "CRMDocumentation Url - file:///elsewhere/* FullTrust" }, Groups());
        }

        static string[] Groups()
        {
            // Each child group as its name, membership condition and permission set name, joined
            // by spaces.
            return SetupHost.Program.User().RootCodeGroup.Children.Cast<CodeGroup>()
                .Select(group => group.Name + " " + group.MembershipCondition + " " + group.PermissionSetName).ToArray();
        }
    }
}
