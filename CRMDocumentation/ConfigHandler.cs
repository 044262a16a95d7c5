namespace CRMDocumentation
{
    using System.Windows.Forms;
    using Excel = Microsoft.Office.Interop.Excel;
    using Office = Microsoft.Office.Core;

    public class ConfigHandler : System.Configuration.ConfigurationSection
    {
        public ConfigHandler() : base()
        {
        }

        [System.Configuration.ConfigurationProperty("Entity")]
        public EntityConfigElement Entity
        {
            get
            {
                return ((EntityConfigElement)(this["Entity"]));
            }
            set
            {
                this["Entity"] = value;
            }
        }
    }

    public class EntityConfigElement : System.Configuration.ConfigurationElement
    {
        public EntityConfigElement()
        {
        }

        public EntityConfigElement(string _entityname, bool _process)
        {
            this.EntityName = _entityname;
            this.Process = _process;
        }

        [System.Configuration.ConfigurationProperty("EntityName", DefaultValue = "Account", IsRequired = true), System.Configuration.StringValidator(InvalidCharacters = "~!@#$%^&*()[]{}/;\'\"|\\", MinLength = 1, MaxLength = 60)]
        public string EntityName
        {
            get
            {
                return ((string)(this["EntityName"]));
            }
            set
            {
                this["EntityName"] = value;
            }
        }

        [System.Configuration.ConfigurationProperty("Process", DefaultValue = true, IsRequired = true)]
        public bool Process
        {
            get
            {
                return ((bool)(this["Process"]));
            }
            set
            {
                this["Process"] = value;
            }
        }
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonReadOnlyCollection
    {
        public ThisRibbonCollection()
        {
        }
    }
}
