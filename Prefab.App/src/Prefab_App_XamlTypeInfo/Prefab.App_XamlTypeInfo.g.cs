namespace Prefab.App.Prefab_App_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    partial class XamlTypeInfoProvider
    {
        private string[] _typeNameTable;
        private global::System.Type[] _typeTable;
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType itemXamlType;
            lock(_xamlTypeCacheByType) {
            if (_xamlTypeCacheByType.TryGetValue(type, out itemXamlType))
            {
                return itemXamlType;
            }
            int typeIndex = LookupTypeIndexByType(type);
            if (typeIndex != -1)
            {
                itemXamlType = CreateXamlType(typeIndex);
            }
            
            global::Microsoft.UI.Xaml.Markup.XamlUserType userType = itemXamlType as global::Microsoft.UI.Xaml.Markup.XamlUserType;
            if (itemXamlType == null || (userType != null && userType.IsReturnTypeStub && !userType.IsLocalType))
            {
                // check other providers
                global::Microsoft.UI.Xaml.Markup.IXamlType otherXamlType = CheckOtherMetadataProvidersForType(type);
                if (otherXamlType != null)
                {
                    if (otherXamlType.IsConstructible || itemXamlType == null)
                    {
                        itemXamlType = otherXamlType;
                    }
                }
            }
            
            if (itemXamlType != null)
            {
                _xamlTypeCacheByName.Add(itemXamlType.FullName, itemXamlType);
                _xamlTypeCacheByType.Add(itemXamlType.UnderlyingType, itemXamlType);
            }
            }
            return itemXamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            
            global::Microsoft.UI.Xaml.Markup.IXamlType itemXamlType;
            lock(_xamlTypeCacheByType) {
            if (_xamlTypeCacheByName.TryGetValue(typeName, out itemXamlType))
            {
                return itemXamlType;
            }
            int typeIndex = LookupTypeIndexByName(typeName);
            if (typeIndex != -1)
            {
                itemXamlType = CreateXamlType(typeIndex);
            }
            
            global::Microsoft.UI.Xaml.Markup.XamlUserType userType = itemXamlType as global::Microsoft.UI.Xaml.Markup.XamlUserType;
            if (itemXamlType == null || (userType != null && userType.IsReturnTypeStub && !userType.IsLocalType))
            {
                // check other providers
                global::Microsoft.UI.Xaml.Markup.IXamlType otherXamlType = CheckOtherMetadataProvidersForName(typeName);
                if (otherXamlType != null)
                {
                    if (otherXamlType.IsConstructible || itemXamlType == null)
                    {
                        itemXamlType = otherXamlType;
                    }
                }
            }
            
            if (itemXamlType != null)
            {
                _xamlTypeCacheByName.Add(itemXamlType.FullName, itemXamlType);
                _xamlTypeCacheByType.Add(itemXamlType.UnderlyingType, itemXamlType);
            }
            }
            return itemXamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }
            
            global::Microsoft.UI.Xaml.Markup.IXamlMember itemXamlMember;
            lock(_xamlMembers) {
            if (_xamlMembers.TryGetValue(longMemberName, out itemXamlMember))
            {
                return itemXamlMember;
            }
            itemXamlMember = CreateXamlMember(longMemberName);
            if (itemXamlMember != null)
            {
                _xamlMembers.Add(longMemberName, itemXamlMember);
            }
            }
            return itemXamlMember;
        }

        private void InitTypeTables()
        {
            _typeNameTable = new string[155];
            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.XamlControlsResources";
            _typeNameTable[1] = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[2] = "Object";
            _typeNameTable[3] = "Boolean";
            _typeNameTable[4] = "Microsoft.UI.Xaml.Controls.ListViewItem";
            _typeNameTable[5] = "Microsoft.UI.Xaml.Controls.RadioButton";
            _typeNameTable[6] = "Prefab.App.DesignSystem.EditorPanes";
            _typeNameTable[7] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[8] = "String";
            _typeNameTable[9] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.UIElement>";
            _typeNameTable[10] = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[11] = "Double";
            _typeNameTable[12] = "Prefab.App.DesignSystem.PaneListSection";
            _typeNameTable[13] = "System.Collections.Generic.IList`1<Prefab.App.DesignSystem.PaneListRow>";
            _typeNameTable[14] = "Prefab.App.DesignSystem.PaneListRow";
            _typeNameTable[15] = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[16] = "Microsoft.UI.Xaml.Media.Brush";
            _typeNameTable[17] = "Prefab.App.DesignSystem.PrefabForcedState";
            _typeNameTable[18] = "System.Enum";
            _typeNameTable[19] = "System.ValueType";
            _typeNameTable[20] = "Int32";
            _typeNameTable[21] = "Prefab.App.DesignSystem.PrefabSplitButton";
            _typeNameTable[22] = "Microsoft.UI.Xaml.Controls.SplitButton";
            _typeNameTable[23] = "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase";
            _typeNameTable[24] = "System.Windows.Input.ICommand";
            _typeNameTable[25] = "Prefab.App.Automation.AutomationView";
            _typeNameTable[26] = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[27] = "System.Func`1<System.Collections.Generic.IReadOnlyList`1<Prefab.Core.Models.ActionDefinition>>";
            _typeNameTable[28] = "System.MulticastDelegate";
            _typeNameTable[29] = "System.Delegate";
            _typeNameTable[30] = "System.Func`2<String, System.Threading.Tasks.Task`1<String>>";
            _typeNameTable[31] = "Prefab.App.DesignSystem.SectionHeader";
            _typeNameTable[32] = "Prefab.App.DesignSystem.SectionHeaderKind";
            _typeNameTable[33] = "Prefab.App.DesignSystem.ChoicePanel";
            _typeNameTable[34] = "Microsoft.UI.Xaml.Controls.Panel";
            _typeNameTable[35] = "Prefab.App.DesignSystem.ChoiceButton";
            _typeNameTable[36] = "Prefab.App.DesignSystem.ChoiceTile";
            _typeNameTable[37] = "Prefab.App.DesignSystem.ChoiceCard";
            _typeNameTable[38] = "Prefab.App.DesignSystem.ChoiceSheet";
            _typeNameTable[39] = "Prefab.App.DesignSystem.FrameSheet";
            _typeNameTable[40] = "Prefab.App.DesignSystem.PromptSheet";
            _typeNameTable[41] = "Prefab.App.DesignSystem.InspectorSheet";
            _typeNameTable[42] = "Prefab.App.Library.LibrarySheet";
            _typeNameTable[43] = "Prefab.App.DesignSystem.ContentHeader";
            _typeNameTable[44] = "Prefab.App.DesignSystem.PrefabTabBar";
            _typeNameTable[45] = "Microsoft.UI.Xaml.Controls.SelectorBar";
            _typeNameTable[46] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.SelectorBarItem>";
            _typeNameTable[47] = "Microsoft.UI.Xaml.Controls.SelectorBarItem";
            _typeNameTable[48] = "Microsoft.UI.Xaml.Controls.ItemContainer";
            _typeNameTable[49] = "Microsoft.UI.Xaml.Controls.IconElement";
            _typeNameTable[50] = "Prefab.App.DesignSystem.PrefabTab";
            _typeNameTable[51] = "Prefab.App.DesignSystem.PrefabButton";
            _typeNameTable[52] = "Microsoft.UI.Xaml.Controls.Button";
            _typeNameTable[53] = "Prefab.App.DesignSystem.PrefabButtonRole";
            _typeNameTable[54] = "Prefab.App.DesignSystem.PrefabButtonSize";
            _typeNameTable[55] = "Prefab.App.DesignSystem.FloatingSurface";
            _typeNameTable[56] = "Prefab.App.DesignSystem.TokenChip";
            _typeNameTable[57] = "Prefab.App.DesignSystem.EmptyState";
            _typeNameTable[58] = "Prefab.App.DesignSystem.SidebarSheet";
            _typeNameTable[59] = "Prefab.App.DesignSystem.Disclosure";
            _typeNameTable[60] = "Prefab.App.DesignSystem.Card";
            _typeNameTable[61] = "Prefab.App.DesignSystem.StatTile";
            _typeNameTable[62] = "Prefab.App.DesignSystem.Badge";
            _typeNameTable[63] = "Prefab.App.DesignSystem.CountBadge";
            _typeNameTable[64] = "Microsoft.UI.Xaml.Controls.InfoBadge";
            _typeNameTable[65] = "Microsoft.UI.Xaml.Controls.IconSource";
            _typeNameTable[66] = "Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings";
            _typeNameTable[67] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[68] = "Prefab.App.DesignSystem.InlineTip";
            _typeNameTable[69] = "Prefab.App.DesignSystem.InlineTipKind";
            _typeNameTable[70] = "Prefab.App.DesignSystem.FormRow";
            _typeNameTable[71] = "Prefab.App.DesignSystem.FormRowLayout";
            _typeNameTable[72] = "Prefab.App.DesignSystem.DesignSheetView";
            _typeNameTable[73] = "Prefab.App.DesignSystem.PaneDetailHeader";
            _typeNameTable[74] = "Prefab.App.DesignSystem.SearchField";
            _typeNameTable[75] = "Prefab.App.DesignSystem.PanelRowButton";
            _typeNameTable[76] = "Prefab.App.DesignSystem.TextLinkButton";
            _typeNameTable[77] = "Prefab.App.DesignSystem.ChipButton";
            _typeNameTable[78] = "Prefab.App.DesignSystem.InspectorHeader";
            _typeNameTable[79] = "Prefab.App.DesignSystem.DestinationSwitcher";
            _typeNameTable[80] = "System.Collections.Generic.IList`1<Prefab.App.DesignSystem.DestinationSegment>";
            _typeNameTable[81] = "Prefab.App.DesignSystem.DestinationSegment";
            _typeNameTable[82] = "Prefab.App.DesignSystem.SidebarSectionHeader";
            _typeNameTable[83] = "Prefab.App.DesignSystem.SidebarList";
            _typeNameTable[84] = "Microsoft.UI.Xaml.Controls.ListView";
            _typeNameTable[85] = "Microsoft.UI.Xaml.Controls.ItemsControl";
            _typeNameTable[86] = "Prefab.App.DesignSystem.SidebarRow";
            _typeNameTable[87] = "Prefab.App.DesignSystem.SidebarItemLabel";
            _typeNameTable[88] = "Prefab.App.DesignSystem.SidebarRowEmphasis";
            _typeNameTable[89] = "Prefab.App.Globals.GlobalsTile";
            _typeNameTable[90] = "Prefab.App.Globals.GlobalsView";
            _typeNameTable[91] = "Prefab.App.Library.LibraryGallery";
            _typeNameTable[92] = "Microsoft.UI.Xaml.Controls.GridView";
            _typeNameTable[93] = "Prefab.App.Library.LibraryRow";
            _typeNameTable[94] = "Prefab.App.Library.LibraryItem";
            _typeNameTable[95] = "Microsoft.UI.Xaml.Controls.GridViewItem";
            _typeNameTable[96] = "Guid";
            _typeNameTable[97] = "Prefab.App.Shell.TemplateRow";
            _typeNameTable[98] = "Prefab.App.Library.LibraryCard";
            _typeNameTable[99] = "Prefab.App.DesignSystem.PaneTile";
            _typeNameTable[100] = "Prefab.App.DesignSystem.TitleAccessoryPanel";
            _typeNameTable[101] = "Prefab.App.Library.LibraryView";
            _typeNameTable[102] = "Prefab.App.Shell.SidebarView";
            _typeNameTable[103] = "Microsoft.UI.Xaml.FrameworkElement";
            _typeNameTable[104] = "Prefab.App.Shell.ResizeHandle";
            _typeNameTable[105] = "Prefab.App.Tour.TourOverlay";
            _typeNameTable[106] = "Microsoft.UI.Xaml.Controls.Grid";
            _typeNameTable[107] = "Microsoft.UI.Xaml.Controls.MenuBar";
            _typeNameTable[108] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuBarItem>";
            _typeNameTable[109] = "Microsoft.UI.Xaml.Controls.MenuBarItem";
            _typeNameTable[110] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>";
            _typeNameTable[111] = "Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase";
            _typeNameTable[112] = "Prefab.App.Structure.StructureView";
            _typeNameTable[113] = "Prefab.App.Settings.SettingsView";
            _typeNameTable[114] = "Microsoft.UI.Xaml.Controls.InfoBar";
            _typeNameTable[115] = "Microsoft.UI.Xaml.Controls.InfoBarSeverity";
            _typeNameTable[116] = "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase";
            _typeNameTable[117] = "Microsoft.UI.Xaml.Style";
            _typeNameTable[118] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[119] = "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings";
            _typeNameTable[120] = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[121] = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[122] = "Prefab.App.Structure.CanvasGrid";
            _typeNameTable[123] = "Microsoft.UI.Xaml.Controls.Canvas";
            _typeNameTable[124] = "Prefab.App.MainWindow";
            _typeNameTable[125] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[126] = "Prefab.App.Placeholders.PlaceholdersView";
            _typeNameTable[127] = "Prefab.App.Structure.CanvasSurface";
            _typeNameTable[128] = "Prefab.App.Structure.StructureCanvas";
            _typeNameTable[129] = "Prefab.App.Structure.StructurePanel";
            _typeNameTable[130] = "Prefab.App.DesignSystem.ChoiceSegment";
            _typeNameTable[131] = "Prefab.App.DesignSystem.DisclosureHeading";
            _typeNameTable[132] = "Microsoft.UI.Xaml.Controls.ItemsView";
            _typeNameTable[133] = "Microsoft.UI.Xaml.Controls.Layout";
            _typeNameTable[134] = "Microsoft.UI.Xaml.IElementFactory";
            _typeNameTable[135] = "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider";
            _typeNameTable[136] = "Microsoft.UI.Xaml.Controls.ScrollView";
            _typeNameTable[137] = "System.Collections.Generic.IReadOnlyList`1<Object>";
            _typeNameTable[138] = "Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode";
            _typeNameTable[139] = "Microsoft.UI.Xaml.Controls.Primitives.IScrollController";
            _typeNameTable[140] = "Microsoft.UI.Xaml.Controls.StackLayout";
            _typeNameTable[141] = "Microsoft.UI.Xaml.Controls.VirtualizingLayout";
            _typeNameTable[142] = "Microsoft.UI.Xaml.Controls.Orientation";
            _typeNameTable[143] = "Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation";
            _typeNameTable[144] = "Prefab.App.Library.GridPattern";
            _typeNameTable[145] = "Prefab.App.DesignSystem.PaneSectionFold";
            _typeNameTable[146] = "Prefab.App.DesignSystem.PaneRowsList";
            _typeNameTable[147] = "Microsoft.UI.Xaml.Controls.TextBox";
            _typeNameTable[148] = "Microsoft.UI.Xaml.Controls.ListViewHeaderItem";
            _typeNameTable[149] = "Microsoft.UI.Xaml.Thickness";
            _typeNameTable[150] = "Microsoft.UI.Xaml.CornerRadius";
            _typeNameTable[151] = "Windows.UI.Color";
            _typeNameTable[152] = "Byte";
            _typeNameTable[153] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[154] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";

            _typeTable = new global::System.Type[155];
            _typeTable[0] = typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources);
            _typeTable[1] = typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[2] = typeof(object);
            _typeTable[3] = typeof(bool);
            _typeTable[4] = typeof(global::Microsoft.UI.Xaml.Controls.ListViewItem);
            _typeTable[5] = typeof(global::Microsoft.UI.Xaml.Controls.RadioButton);
            _typeTable[6] = typeof(global::Prefab.App.DesignSystem.EditorPanes);
            _typeTable[7] = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[8] = typeof(string);
            _typeTable[9] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.UIElement>);
            _typeTable[10] = typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[11] = typeof(double);
            _typeTable[12] = typeof(global::Prefab.App.DesignSystem.PaneListSection);
            _typeTable[13] = typeof(global::System.Collections.Generic.IList<global::Prefab.App.DesignSystem.PaneListRow>);
            _typeTable[14] = typeof(global::Prefab.App.DesignSystem.PaneListRow);
            _typeTable[15] = typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[16] = typeof(global::Microsoft.UI.Xaml.Media.Brush);
            _typeTable[17] = typeof(global::Prefab.App.DesignSystem.PrefabForcedState);
            _typeTable[18] = typeof(global::System.Enum);
            _typeTable[19] = typeof(global::System.ValueType);
            _typeTable[20] = typeof(int);
            _typeTable[21] = typeof(global::Prefab.App.DesignSystem.PrefabSplitButton);
            _typeTable[22] = typeof(global::Microsoft.UI.Xaml.Controls.SplitButton);
            _typeTable[23] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase);
            _typeTable[24] = typeof(global::System.Windows.Input.ICommand);
            _typeTable[25] = typeof(global::Prefab.App.Automation.AutomationView);
            _typeTable[26] = typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[27] = typeof(global::System.Func<global::System.Collections.Generic.IReadOnlyList<global::Prefab.Core.Models.ActionDefinition>>);
            _typeTable[28] = typeof(global::System.MulticastDelegate);
            _typeTable[29] = typeof(global::System.Delegate);
            _typeTable[30] = typeof(global::System.Func<string, global::System.Threading.Tasks.Task<string>>);
            _typeTable[31] = typeof(global::Prefab.App.DesignSystem.SectionHeader);
            _typeTable[32] = typeof(global::Prefab.App.DesignSystem.SectionHeaderKind);
            _typeTable[33] = typeof(global::Prefab.App.DesignSystem.ChoicePanel);
            _typeTable[34] = typeof(global::Microsoft.UI.Xaml.Controls.Panel);
            _typeTable[35] = typeof(global::Prefab.App.DesignSystem.ChoiceButton);
            _typeTable[36] = typeof(global::Prefab.App.DesignSystem.ChoiceTile);
            _typeTable[37] = typeof(global::Prefab.App.DesignSystem.ChoiceCard);
            _typeTable[38] = typeof(global::Prefab.App.DesignSystem.ChoiceSheet);
            _typeTable[39] = typeof(global::Prefab.App.DesignSystem.FrameSheet);
            _typeTable[40] = typeof(global::Prefab.App.DesignSystem.PromptSheet);
            _typeTable[41] = typeof(global::Prefab.App.DesignSystem.InspectorSheet);
            _typeTable[42] = typeof(global::Prefab.App.Library.LibrarySheet);
            _typeTable[43] = typeof(global::Prefab.App.DesignSystem.ContentHeader);
            _typeTable[44] = typeof(global::Prefab.App.DesignSystem.PrefabTabBar);
            _typeTable[45] = typeof(global::Microsoft.UI.Xaml.Controls.SelectorBar);
            _typeTable[46] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>);
            _typeTable[47] = typeof(global::Microsoft.UI.Xaml.Controls.SelectorBarItem);
            _typeTable[48] = typeof(global::Microsoft.UI.Xaml.Controls.ItemContainer);
            _typeTable[49] = typeof(global::Microsoft.UI.Xaml.Controls.IconElement);
            _typeTable[50] = typeof(global::Prefab.App.DesignSystem.PrefabTab);
            _typeTable[51] = typeof(global::Prefab.App.DesignSystem.PrefabButton);
            _typeTable[52] = typeof(global::Microsoft.UI.Xaml.Controls.Button);
            _typeTable[53] = typeof(global::Prefab.App.DesignSystem.PrefabButtonRole);
            _typeTable[54] = typeof(global::Prefab.App.DesignSystem.PrefabButtonSize);
            _typeTable[55] = typeof(global::Prefab.App.DesignSystem.FloatingSurface);
            _typeTable[56] = typeof(global::Prefab.App.DesignSystem.TokenChip);
            _typeTable[57] = typeof(global::Prefab.App.DesignSystem.EmptyState);
            _typeTable[58] = typeof(global::Prefab.App.DesignSystem.SidebarSheet);
            _typeTable[59] = typeof(global::Prefab.App.DesignSystem.Disclosure);
            _typeTable[60] = typeof(global::Prefab.App.DesignSystem.Card);
            _typeTable[61] = typeof(global::Prefab.App.DesignSystem.StatTile);
            _typeTable[62] = typeof(global::Prefab.App.DesignSystem.Badge);
            _typeTable[63] = typeof(global::Prefab.App.DesignSystem.CountBadge);
            _typeTable[64] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge);
            _typeTable[65] = typeof(global::Microsoft.UI.Xaml.Controls.IconSource);
            _typeTable[66] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings);
            _typeTable[67] = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[68] = typeof(global::Prefab.App.DesignSystem.InlineTip);
            _typeTable[69] = typeof(global::Prefab.App.DesignSystem.InlineTipKind);
            _typeTable[70] = typeof(global::Prefab.App.DesignSystem.FormRow);
            _typeTable[71] = typeof(global::Prefab.App.DesignSystem.FormRowLayout);
            _typeTable[72] = typeof(global::Prefab.App.DesignSystem.DesignSheetView);
            _typeTable[73] = typeof(global::Prefab.App.DesignSystem.PaneDetailHeader);
            _typeTable[74] = typeof(global::Prefab.App.DesignSystem.SearchField);
            _typeTable[75] = typeof(global::Prefab.App.DesignSystem.PanelRowButton);
            _typeTable[76] = typeof(global::Prefab.App.DesignSystem.TextLinkButton);
            _typeTable[77] = typeof(global::Prefab.App.DesignSystem.ChipButton);
            _typeTable[78] = typeof(global::Prefab.App.DesignSystem.InspectorHeader);
            _typeTable[79] = typeof(global::Prefab.App.DesignSystem.DestinationSwitcher);
            _typeTable[80] = typeof(global::System.Collections.Generic.IList<global::Prefab.App.DesignSystem.DestinationSegment>);
            _typeTable[81] = typeof(global::Prefab.App.DesignSystem.DestinationSegment);
            _typeTable[82] = typeof(global::Prefab.App.DesignSystem.SidebarSectionHeader);
            _typeTable[83] = typeof(global::Prefab.App.DesignSystem.SidebarList);
            _typeTable[84] = typeof(global::Microsoft.UI.Xaml.Controls.ListView);
            _typeTable[85] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsControl);
            _typeTable[86] = typeof(global::Prefab.App.DesignSystem.SidebarRow);
            _typeTable[87] = typeof(global::Prefab.App.DesignSystem.SidebarItemLabel);
            _typeTable[88] = typeof(global::Prefab.App.DesignSystem.SidebarRowEmphasis);
            _typeTable[89] = typeof(global::Prefab.App.Globals.GlobalsTile);
            _typeTable[90] = typeof(global::Prefab.App.Globals.GlobalsView);
            _typeTable[91] = typeof(global::Prefab.App.Library.LibraryGallery);
            _typeTable[92] = typeof(global::Microsoft.UI.Xaml.Controls.GridView);
            _typeTable[93] = typeof(global::Prefab.App.Library.LibraryRow);
            _typeTable[94] = typeof(global::Prefab.App.Library.LibraryItem);
            _typeTable[95] = typeof(global::Microsoft.UI.Xaml.Controls.GridViewItem);
            _typeTable[96] = typeof(global::System.Guid);
            _typeTable[97] = typeof(global::Prefab.App.Shell.TemplateRow);
            _typeTable[98] = typeof(global::Prefab.App.Library.LibraryCard);
            _typeTable[99] = typeof(global::Prefab.App.DesignSystem.PaneTile);
            _typeTable[100] = typeof(global::Prefab.App.DesignSystem.TitleAccessoryPanel);
            _typeTable[101] = typeof(global::Prefab.App.Library.LibraryView);
            _typeTable[102] = typeof(global::Prefab.App.Shell.SidebarView);
            _typeTable[103] = typeof(global::Microsoft.UI.Xaml.FrameworkElement);
            _typeTable[104] = typeof(global::Prefab.App.Shell.ResizeHandle);
            _typeTable[105] = typeof(global::Prefab.App.Tour.TourOverlay);
            _typeTable[106] = typeof(global::Microsoft.UI.Xaml.Controls.Grid);
            _typeTable[107] = typeof(global::Microsoft.UI.Xaml.Controls.MenuBar);
            _typeTable[108] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuBarItem>);
            _typeTable[109] = typeof(global::Microsoft.UI.Xaml.Controls.MenuBarItem);
            _typeTable[110] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>);
            _typeTable[111] = typeof(global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase);
            _typeTable[112] = typeof(global::Prefab.App.Structure.StructureView);
            _typeTable[113] = typeof(global::Prefab.App.Settings.SettingsView);
            _typeTable[114] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBar);
            _typeTable[115] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity);
            _typeTable[116] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase);
            _typeTable[117] = typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[118] = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[119] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings);
            _typeTable[120] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[121] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[122] = typeof(global::Prefab.App.Structure.CanvasGrid);
            _typeTable[123] = typeof(global::Microsoft.UI.Xaml.Controls.Canvas);
            _typeTable[124] = typeof(global::Prefab.App.MainWindow);
            _typeTable[125] = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[126] = typeof(global::Prefab.App.Placeholders.PlaceholdersView);
            _typeTable[127] = typeof(global::Prefab.App.Structure.CanvasSurface);
            _typeTable[128] = typeof(global::Prefab.App.Structure.StructureCanvas);
            _typeTable[129] = typeof(global::Prefab.App.Structure.StructurePanel);
            _typeTable[130] = typeof(global::Prefab.App.DesignSystem.ChoiceSegment);
            _typeTable[131] = typeof(global::Prefab.App.DesignSystem.DisclosureHeading);
            _typeTable[132] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsView);
            _typeTable[133] = typeof(global::Microsoft.UI.Xaml.Controls.Layout);
            _typeTable[134] = typeof(global::Microsoft.UI.Xaml.IElementFactory);
            _typeTable[135] = typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider);
            _typeTable[136] = typeof(global::Microsoft.UI.Xaml.Controls.ScrollView);
            _typeTable[137] = typeof(global::System.Collections.Generic.IReadOnlyList<object>);
            _typeTable[138] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode);
            _typeTable[139] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.IScrollController);
            _typeTable[140] = typeof(global::Microsoft.UI.Xaml.Controls.StackLayout);
            _typeTable[141] = typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout);
            _typeTable[142] = typeof(global::Microsoft.UI.Xaml.Controls.Orientation);
            _typeTable[143] = typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation);
            _typeTable[144] = typeof(global::Prefab.App.Library.GridPattern);
            _typeTable[145] = typeof(global::Prefab.App.DesignSystem.PaneSectionFold);
            _typeTable[146] = typeof(global::Prefab.App.DesignSystem.PaneRowsList);
            _typeTable[147] = typeof(global::Microsoft.UI.Xaml.Controls.TextBox);
            _typeTable[148] = typeof(global::Microsoft.UI.Xaml.Controls.ListViewHeaderItem);
            _typeTable[149] = typeof(global::Microsoft.UI.Xaml.Thickness);
            _typeTable[150] = typeof(global::Microsoft.UI.Xaml.CornerRadius);
            _typeTable[151] = typeof(global::Windows.UI.Color);
            _typeTable[152] = typeof(byte);
            _typeTable[153] = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[154] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);

        }
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }

            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if (0 == string.CompareOrdinal(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }

            return -1;
        
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }

            for (int i=0; i<_typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }

            return -1;
        
        }

        object Activate_0_XamlControlsResources()
        {
            return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources();
        }

        object Activate_6_EditorPanes()
        {
            return new global::Prefab.App.DesignSystem.EditorPanes();
        }

        object Activate_12_PaneListSection()
        {
            return new global::Prefab.App.DesignSystem.PaneListSection();
        }

        object Activate_14_PaneListRow()
        {
            return new global::Prefab.App.DesignSystem.PaneListRow();
        }

        object Activate_21_PrefabSplitButton()
        {
            return new global::Prefab.App.DesignSystem.PrefabSplitButton();
        }

        object Activate_22_SplitButton()
        {
            return new global::Microsoft.UI.Xaml.Controls.SplitButton();
        }

        object Activate_25_AutomationView()
        {
            return new global::Prefab.App.Automation.AutomationView();
        }

        object Activate_31_SectionHeader()
        {
            return new global::Prefab.App.DesignSystem.SectionHeader();
        }
    }
}
