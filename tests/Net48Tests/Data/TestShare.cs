using System;
using System.IO;
using Microsoft.Win32;

namespace Net48Tests.Data
{
    /// <summary>
    /// A small environment written as XML files under a temp folder, with the registry's central
    /// path and current environment pointed at it.
    /// </summary>
    public class TestShare
    {
        public readonly string Root;
        public readonly Guid EnvId = Guid.NewGuid();
        public readonly Guid PluginId = Guid.NewGuid(), PackageId = Guid.NewGuid(), OtherPackageId = Guid.NewGuid();
        public readonly Guid LayerId = Guid.NewGuid(), CollectionId = Guid.NewGuid(), ChildCollectionId = Guid.NewGuid();
        public readonly Guid ComputerId = Guid.NewGuid(), CategoryId = Guid.NewGuid(), PackageCategoryId = Guid.NewGuid();
        public readonly Guid FilterId = Guid.NewGuid(), EventId = Guid.NewGuid(), EventMapId = Guid.NewGuid(), UtlId = Guid.NewGuid();
        public readonly Guid TemplateId = Guid.NewGuid(), PathFieldId = Guid.NewGuid(), ModeFieldId = Guid.NewGuid();
        public readonly Guid PackageActionSetId = Guid.NewGuid(), PluginActionSetId = Guid.NewGuid(), ActionItemId = Guid.NewGuid();
        public readonly Guid StringVarId = Guid.NewGuid(), CredentialsVarId = Guid.NewGuid(), ListVarId = Guid.NewGuid(), EmptyListVarId = Guid.NewGuid();
        public readonly Guid FilterOnVarId = Guid.NewGuid();

        public string Env => $"{Root}/{EnvId}";
        public string Config => $"{Env}/config";

        public TestShare(string rootSuffix = "")
        {
            Root = Path.Combine(Path.GetTempPath(), "share-" + Guid.NewGuid().ToString("N") + rootSuffix);
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(BraviDor.Data.Registry.KeyPath))
            {
                key.SetValue(BraviDor.Data.Registry.CentralPathValueName, Root);
                key.SetValue(BraviDor.Data.Registry.EnvironmentValueName, EnvId.ToString());
            }

            Directory.CreateDirectory($"{Config}/files");
            Write("config/Environment.xml", $"<Environment><Id>{EnvId}</Id><Name>Test env</Name><Prefix>TST</Prefix><Type>2</Type><Version>1.2</Version></Environment>");
            Write($"config/categories/{CategoryId}.xml", $"<ConfigurationCategory><Id>{CategoryId}</Id><Name>Apps</Name></ConfigurationCategory>");
            Write($"config/packagecategories/{PackageCategoryId}.xml", $"<PackageCategory><Id>{PackageCategoryId}</Id><Name>Office</Name></PackageCategory>");
            Write($"config/filters/{FilterId}.xml", $"<Filter><Id>{FilterId}</Id><Name>Only servers</Name><FilterExpression>$true</FilterExpression></Filter>");
            Write($"config/events/{EventId}.xml", $"<Event><Id>{EventId}</Id><Name>Logon</Name></Event>");
            Write($"config/eventmaps/{EventMapId}/EventMap.xml",
                $"<EventMap><Id>{EventMapId}</Id><Name>Servers</Name><ErrorActionPreference>Stop</ErrorActionPreference>" +
                $"<Events><Event><EventId>{EventId}</EventId><Plugins><Id>{PluginId}</Id></Plugins></Event></Events></EventMap>");
            Write($"config/actionitems/{TemplateId}/Template.xml",
                $"<ActionItemTemplate><Id>{TemplateId}</Id><Name>Copy</Name><InvocationFunction>Invoke-Copy</InvocationFunction>" +
                $"<UsablePlugins><Plugin>{PluginId}</Plugin></UsablePlugins><Fields>" +
                $"<Field><Id>{PathFieldId}</Id><Name>Path</Name><Type>System.String</Type><IsRequired>true</IsRequired><DefaultValue>C:\\temp</DefaultValue></Field>" +
                $"<Field><Id>{ModeFieldId}</Id><Name>Mode</Name><Type>System.String</Type><DefaultValue>fast</DefaultValue></Field>" +
                "</Fields></ActionItemTemplate>");

            Write($"config/plugins/{PluginId}/Plugin.xml",
                $"<Plugin><Id>{PluginId}</Id><Name>General</Name><ActionSets><ActionSet><Id>{PluginActionSetId}</Id><Name>Setup</Name>" +
                $"<ConfigurationCategoryId>{CategoryId}</ConfigurationCategoryId></ActionSet></ActionSets></Plugin>");
            Write($"config/plugins/{PluginId}/GlobalVariables.xml", "<Variables>" +
                Variable(StringVarId, PluginId, "Greeting", "System.String", "hello") +
                Variable(CredentialsVarId, PluginId, "Account", "BraviDor.Data.Types.Credentials", "<Credentials><UserName>CORP\\svc</UserName><Password>pw</Password></Credentials>") +
                Variable(ListVarId, PluginId, "Size", "BraviDor.Data.Types.List", "<List><PossibleValues><string>S</string><string>L</string></PossibleValues><Value><string>L</string></Value></List>") +
                Variable(EmptyListVarId, PluginId, "Color", "BraviDor.Data.Types.List", "") +
                "</Variables>");
            Write($"config/plugins/{PluginId}/VariableFilters.xml",
                $"<VariableFilters><VariableFilter><Id>{FilterOnVarId}</Id><VariableId>{StringVarId}</VariableId><ParentId>{PluginId}</ParentId>" +
                "<FilterExpression>$x -eq 1</FilterExpression><Value>hi</Value><Priority>3</Priority></VariableFilter></VariableFilters>");
            Write($"config/plugins/{PluginId}/PrivateVariables.xml", "<Variables>" + Variable(Guid.NewGuid(), PluginId, "Secret", "System.String", "s3") + "</Variables>");

            Write($"config/packages/{PackageId}/Package.xml",
                $"<Package><Id>{PackageId}</Id><Name>Word</Name><Description>Editor</Description><PackageCategoryId>{PackageCategoryId}</PackageCategoryId>" +
                "<Metadata><Property name=\"Author\">jan</Property></Metadata><Version>4</Version>" +
                $"<ActionSets><ActionSet><Id>{PackageActionSetId}</Id><Name>Install</Name><ConfigurationCategoryId>{CategoryId}</ConfigurationCategoryId><OrderNumber>1</OrderNumber>" +
                "<FilterExpression>$true</FilterExpression></ActionSet></ActionSets>" +
                $"<OverriddenVariables><Variable><Id>{StringVarId}</Id><ParentId>{PluginId}</ParentId><Value>package value</Value></Variable></OverriddenVariables></Package>");
            Write($"config/packages/{PackageId}/AI/{ActionItemId}/ActionItem.xml",
                $"<ActionItem><Id>{ActionItemId}</Id><ActionItemTemplateId>{TemplateId}</ActionItemTemplateId><ActionSetId>{PackageActionSetId}</ActionSetId>" +
                $"<OrderNumber>2</OrderNumber><ActionItemVariables><ActionItemVariable><Id>{PathFieldId}</Id><Type>System.String</Type><Value>D:\\data</Value></ActionItemVariable>" +
                "</ActionItemVariables></ActionItem>");
            Write($"config/packages/{OtherPackageId}/Package.xml", $"<Package><Id>{OtherPackageId}</Id><Name>Excel</Name></Package>");

            Write($"config/layers/{LayerId}.xml",
                $"<Layer><Id>{LayerId}</Id><Name>Base</Name><LayerPackages><Package><PackageId>{OtherPackageId}</PackageId><OrderNumber>2</OrderNumber></Package>" +
                $"<Package><PackageId>{PackageId}</PackageId><OrderNumber>1</OrderNumber></Package></LayerPackages></Layer>");
            Write($"config/usertargetedlayers/{UtlId}.xml",
                $"<UserTargetedLayer><Id>{UtlId}</Id><Name>Finance</Name><AutoAddPrefix>true</AutoAddPrefix><SecurityGroup>FIN</SecurityGroup>" +
                $"<Packages><Package><PackageId>{PackageId}</PackageId></Package><Package><PackageId>{PackageId}</PackageId></Package></Packages></UserTargetedLayer>");
            Write($"config/collections/{CollectionId}.xml",
                $"<Collection><Id>{CollectionId}</Id><Name>Servers</Name><ParentId /><EventMapId>{EventMapId}</EventMapId>" +
                $"<CollectionLayers><CollectionLayer><LayerId>{LayerId}</LayerId><ProcessOrderNumber>1</ProcessOrderNumber></CollectionLayer></CollectionLayers>" +
                $"<CollectionPackages><CollectionPackage><PackageId>{PackageId}</PackageId><OrderNumber>5</OrderNumber><InstallTarget><InstallTargetType>Appstack</InstallTargetType></InstallTarget></CollectionPackage></CollectionPackages>" +
                $"<OverriddenVariables><Variable><Id>{StringVarId}</Id><ParentId>{PluginId}</ParentId><Value>collection value</Value></Variable>" +
                $"<Variable><Id>{Guid.NewGuid()}</Id><ParentId>{PluginId}</ParentId><Value>gone</Value><VariableFilters><VariableFilter><Id>{Guid.NewGuid()}</Id>" +
                $"<VariableId>{Guid.NewGuid()}</VariableId><ParentId>{PluginId}</ParentId><FilterExpression>$y</FilterExpression><Value>old</Value><Priority>1</Priority></VariableFilter></VariableFilters></Variable>" +
                "</OverriddenVariables></Collection>");
            Write($"config/collections/{ChildCollectionId}.xml", $"<Collection><Id>{ChildCollectionId}</Id><Name>Web servers</Name><ParentId>{CollectionId}</ParentId></Collection>");
            Write($"config/systems/{ComputerId}.xml", $"<Computer><Id>{ComputerId}</Id><Name>SRV01</Name><CollectionId>{CollectionId}</CollectionId></Computer>");
        }

        public static string Variable(Guid id, Guid parentId, string name, string type, string value) =>
            $"<Variable><Id>{id}</Id><ParentId>{parentId}</ParentId><Name>{name}</Name><Type>{type}</Type><Value>{value}</Value></Variable>";

        /// <summary>
        /// Writes a file below the environment's folder ('/' separated), making its folders.
        /// </summary>
        public string Write(string relativePath, string content) => WriteAt($"{Env}/{relativePath}", content);

        public static string WriteAt(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }
    }
}
