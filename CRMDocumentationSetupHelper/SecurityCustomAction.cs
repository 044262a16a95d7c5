/*
 * Grants full trust to code loaded from an installer-supplied location by adding a code group to
 * the current user's security policy on install, and removes that group on uninstall. Both methods
 * read the "path" and "name" installer parameters, find the policy level labelled "User", and work
 * on that level's root code group. Uninstall picks the group by its name, its URL condition and
 * the "FullTrust" permission set name, so it must get the same parameter values that Install got.
 */
using System.ComponentModel;
using System.Security.Policy;
using System.Security;
using System.Configuration.Install;
using System.Collections;

namespace CRMDocumentationSetupHelper
{
    [RunInstaller(true)]
    public class SecurityCustomAction : Installer
    {
        public SecurityCustomAction()
        {
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // The path becomes the URL membership condition, and the name labels the new group so
            // that Uninstall can find it again.
            string path = this.Context.Parameters["path"];
            string name = this.Context.Parameters["name"];

            PolicyLevel pLevel = null;

            IEnumerator enumerator = System.Security.SecurityManager.PolicyHierarchy();            
            
            // If more than one level had the "User" label, the last one would be kept; if none has
            // it, nothing is changed.
            while (enumerator.MoveNext())
            {
                PolicyLevel policy = ((PolicyLevel)(enumerator.Current));
                
                if (policy.Label == "User")
                {
                    pLevel = policy;
                }

            }

            if (pLevel != null)
            {
                UnionCodeGroup group = (UnionCodeGroup)pLevel.RootCodeGroup;
                PermissionSet fullTrust = pLevel.GetNamedPermissionSet("FullTrust");
                UrlMembershipCondition condition = new UrlMembershipCondition(path);
                // Code whose URL matches the path gets the FullTrust set, joined with whatever its
                // other matching groups grant.
                UnionCodeGroup newgroup = new UnionCodeGroup(condition, new PolicyStatement(fullTrust));
                newgroup.Name = name;

                group.AddChild(newgroup);
                // Saves the changed policy; without this call the new group would exist only in
                // memory.
                System.Security.SecurityManager.SavePolicy();
            }

            
                                 
        }




        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            string path = this.Context.Parameters["path"];
            string name = this.Context.Parameters["name"];
            PolicyLevel pLevel = null;

            IEnumerator enumerator = System.Security.SecurityManager.PolicyHierarchy();

            while (enumerator.MoveNext())
            {
                PolicyLevel policy = ((PolicyLevel)(enumerator.Current));

                if (policy.Label == "User")
                {
                    pLevel = policy;
                }

            }

            if (pLevel != null)
            {
                UnionCodeGroup group = (UnionCodeGroup)pLevel.RootCodeGroup;
                // The conditions are compared by their string form, because this instance is a
                // different object from the stored one.
                string urlmembership = new UrlMembershipCondition(path).ToString();

                foreach (CodeGroup ncode in group.Children)
                {
                    if (ncode.Name == name &&
                        ncode.MembershipCondition.ToString() == urlmembership &&
                        ncode.PermissionSetName == "FullTrust")
                    {
                        group.RemoveChild(ncode);
                        System.Security.SecurityManager.SavePolicy();
                        // Stops after the first match, so each uninstall removes at most one
                        // group.
                        break;
                    }
                }
                
            }

        }

    }
}
