/*
 * Turns a numeric type index into the XAML type description that markup loading asks for.
 * CreateXamlType reads a name and a System.Type from two tables at the same index, then a switch
 * builds one of two shapes. One is a bare XamlSystemBaseType holding only that name and type. The
 * other is a XamlUserType that also carries a base type fetched through GetXamlTypeByName,
 * delegates for creating and initializing instances, and member names, enum values, a content
 * property or flags. An index with no case returns null.
 */
namespace Prefab.App.Prefab_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// Builds the description for one slot. typeIndex picks both the table entries and the
        /// switch case, so the three must agree. For example, typeIndex 36 reads the name and type
        /// at slot 36, then builds a XamlUserType whose base is whatever GetXamlTypeByName returns
        /// for "Prefab.App.DesignSystem.ChoiceButton", with Activate_36_ChoiceTile as its
        /// Activator. Each call builds a new object, and nothing here stores it.
        /// </summary>
        private Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            // The variable is typed as XamlSystemBaseType, yet most cases assign a XamlUserType to
            // it. That assignment only compiles if XamlUserType derives from XamlSystemBaseType.
            // The null start value is what the method returns when typeIndex matches no case. For
            // example, 155 would return null if both tables had a slot 155.
            XamlSystemBaseType xamlType = null;
            // _typeNameTable and _typeTable are read with the same index, so they work as parallel
            // tables: slot n of one must describe the same type as slot n of the other. A
            // typeIndex outside either table fails at these reads, before the switch runs.
            string typeName = _typeNameTable[typeIndex];
            System.Type type = _typeTable[typeIndex];
            // The cases run from 0 to 154 with no gaps and no default. Each case assigns xamlType
            // exactly once and breaks, so the result depends on the index alone. Each delegate
            // named in a case carries that case's number, as Activate_6_EditorPanes does in case
            // 6.
            switch (typeIndex)
            {
            // Case 0 is the one entry given a DictionaryAdd delegate,
            // MapAdd_0_XamlControlsResources, next to its Activator and StaticInitializer. Its
            // base is resolved from "Microsoft.UI.Xaml.ResourceDictionary". It registers one
            // member name and is not marked as a local type.
            case 0:
                XamlUserType controlsResourcesType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary")) { Activator = new Activator(Activate_0_XamlControlsResources), StaticInitializer = new StaticInitializer(StaticInitializer_0_XamlControlsResources), DictionaryAdd = new AddToDictionary(MapAdd_0_XamlControlsResources) };
                controlsResourcesType.AddMemberName("UseCompactResources");
                xamlType = controlsResourcesType;
                break;
            // Cases 1 through 5, like every XamlSystemBaseType case below, pass only the table
            // name and type. They get no base type, member names, delegates or flags. Any of that
            // would need a change to the XamlUserType shape.
            case 1:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 2:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 3:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 4:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 5:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 6 derives from Control and registers 16 member names, from SearchName to
            // FittedPanelWidth. Only names are passed here; any getter or setter behind them comes
            // from elsewhere. SetIsLocalType is called after the names, as in every local entry in
            // this switch.
            case 6:
                XamlUserType editorPanesType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_6_EditorPanes), StaticInitializer = new StaticInitializer(StaticInitializer_6_EditorPanes) };
                editorPanesType.AddMemberName("SearchName");
                editorPanesType.AddMemberName("ListContent");
                editorPanesType.AddMemberName("ListFooter");
                editorPanesType.AddMemberName("EditorHeader");
                editorPanesType.AddMemberName("Editor");
                editorPanesType.AddMemberName("EditorEmpty");
                editorPanesType.AddMemberName("Panel");
                editorPanesType.AddMemberName("ShowsSearch");
                editorPanesType.AddMemberName("SearchText");
                editorPanesType.AddMemberName("SearchPlaceholder");
                editorPanesType.AddMemberName("SearchShortcutHint");
                editorPanesType.AddMemberName("PanelWidth");
                editorPanesType.AddMemberName("PanelMinWidth");
                editorPanesType.AddMemberName("PanelMaxWidth");
                editorPanesType.AddMemberName("SelectedId");
                editorPanesType.AddMemberName("FittedPanelWidth");
                editorPanesType.SetIsLocalType();
                xamlType = editorPanesType;
                break;
            case 7:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 8:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 9 describes a collection interface. Its base is null, and it has no Activator,
            // only a StaticInitializer and a CollectionAdd delegate, VectorAdd_9_IList. It is
            // flagged as a return-type stub. Cases 13, 46, 80, 108, 110 and 154 repeat this exact
            // pattern.
            case 9:
                XamlUserType listType9 = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_9_IList), CollectionAdd = new AddToCollection(VectorAdd_9_IList) };
                listType9.SetIsReturnTypeStub();
                xamlType = listType9;
                break;
            case 10:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 11:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 12 names its content property as a fully qualified "Type.Member" string,
            // "Prefab.App.DesignSystem.PaneListSection.Rows", and registers Rows as the first of
            // its 10 member names. If the Rows member were renamed, this string and the member
            // name would both need the new spelling, since each is written out separately.
            case 12:
                XamlUserType paneListSectionType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_12_PaneListSection), StaticInitializer = new StaticInitializer(StaticInitializer_12_PaneListSection) };
                paneListSectionType.SetContentPropertyName("Prefab.App.DesignSystem.PaneListSection.Rows");
                paneListSectionType.AddMemberName("Rows");
                paneListSectionType.AddMemberName("Title");
                paneListSectionType.AddMemberName("Count");
                paneListSectionType.AddMemberName("Caption");
                paneListSectionType.AddMemberName("Help");
                paneListSectionType.AddMemberName("ShowsCount");
                paneListSectionType.AddMemberName("CanFold");
                paneListSectionType.AddMemberName("IsExpanded");
                paneListSectionType.AddMemberName("IsSelectable");
                paneListSectionType.AddMemberName("Placeholder");
                paneListSectionType.SetIsLocalType();
                xamlType = paneListSectionType;
                break;
            // Case 13 has the same shape as case 9: a null base, a StaticInitializer, a
            // CollectionAdd delegate, VectorAdd_13_IList, and the return-type stub flag. It has no
            // Activator.
            case 13:
                XamlUserType listType13 = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_13_IList), CollectionAdd = new AddToCollection(VectorAdd_13_IList) };
                listType13.SetIsReturnTypeStub();
                xamlType = listType13;
                break;
            // Case 14 derives from ListViewItem rather than Control and registers 14 member names.
            // Among them is ForcedState, a name also registered by cases 35, 51 and 94. Pairs such
            // as Tint/TintKey and TileFill/TileFillKey are separate names, so each needs its own
            // registration.
            case 14:
                XamlUserType paneListRowType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem")) { Activator = new Activator(Activate_14_PaneListRow), StaticInitializer = new StaticInitializer(StaticInitializer_14_PaneListRow) };
                paneListRowType.AddMemberName("Id");
                paneListRowType.AddMemberName("Title");
                paneListRowType.AddMemberName("Subtitle");
                paneListRowType.AddMemberName("Meta");
                paneListRowType.AddMemberName("Glyph");
                paneListRowType.AddMemberName("Tint");
                paneListRowType.AddMemberName("TileFill");
                paneListRowType.AddMemberName("TintKey");
                paneListRowType.AddMemberName("TileFillKey");
                paneListRowType.AddMemberName("IsDimmed");
                paneListRowType.AddMemberName("Leading");
                paneListRowType.AddMemberName("Accessory");
                paneListRowType.AddMemberName("Trailing");
                paneListRowType.AddMemberName("ForcedState");
                paneListRowType.SetIsLocalType();
                xamlType = paneListRowType;
                break;
            case 15:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 16:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 17 is an enum entry based on System.Enum. Each AddEnumValue pairs a text name
            // with a PrefabForcedState member of the same spelling. The string and the member are
            // written separately, so renaming one leaves the other unchanged. Like every enum case
            // in this switch, it has a StaticInitializer but no Activator.
            case 17:
                XamlUserType forcedStateType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_17_PrefabForcedState) };
                forcedStateType.AddEnumValue("None", Prefab.App.DesignSystem.PrefabForcedState.None);
                forcedStateType.AddEnumValue("Hover", Prefab.App.DesignSystem.PrefabForcedState.Hover);
                forcedStateType.AddEnumValue("Pressed", Prefab.App.DesignSystem.PrefabForcedState.Pressed);
                forcedStateType.AddEnumValue("Focus", Prefab.App.DesignSystem.PrefabForcedState.Focus);
                forcedStateType.SetIsLocalType();
                xamlType = forcedStateType;
                break;
            // Cases 18 and 19 form a base chain. Case 18, initialized by
            // StaticInitializer_18_Enum, takes "System.ValueType" as its base. Case 19,
            // initialized by StaticInitializer_19_ValueType, takes "Object". Neither has members,
            // an Activator or the local flag.
            case 18:
                xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType")) { StaticInitializer = new StaticInitializer(StaticInitializer_18_Enum) };
                break;
            case 19:
                xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object")) { StaticInitializer = new StaticInitializer(StaticInitializer_19_ValueType) };
                break;
            case 20:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 21 is based on "Microsoft.UI.Xaml.Controls.SplitButton", and case 22 describes
            // that type. Case 21 registers only its own two names, Glyph and MenuTitle. Case 22's
            // Flyout, Command and CommandParameter appear only under case 22.
            case 21:
                XamlUserType prefabSplitButtonType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton")) { Activator = new Activator(Activate_21_PrefabSplitButton), StaticInitializer = new StaticInitializer(StaticInitializer_21_PrefabSplitButton) };
                prefabSplitButtonType.AddMemberName("Glyph");
                prefabSplitButtonType.AddMemberName("MenuTitle");
                prefabSplitButtonType.SetIsLocalType();
                xamlType = prefabSplitButtonType;
                break;
            // Case 22 derives from ContentControl and has an Activator. Unlike case 21, it is not
            // marked local; the same holds for the other Microsoft.UI.Xaml.Controls entries with
            // activators, such as cases 45, 47, 48 and 64.
            case 22:
                XamlUserType splitButtonType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) { Activator = new Activator(Activate_22_SplitButton), StaticInitializer = new StaticInitializer(StaticInitializer_22_SplitButton) };
                splitButtonType.AddMemberName("Flyout");
                splitButtonType.AddMemberName("Command");
                splitButtonType.AddMemberName("CommandParameter");
                xamlType = splitButtonType;
                break;
            case 23:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 24, initialized by StaticInitializer_24_ICommand, has a null base and is a
            // return-type stub. Unlike cases 9 and 13, it has no CollectionAdd delegate. Cases 137
            // and 139 share this null-base shape without one.
            case 24:
                XamlUserType commandType = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_24_ICommand) };
                commandType.SetIsReturnTypeStub();
                xamlType = commandType;
                break;
            // Case 25 derives from UserControl and registers two member names, GlobalLibrary and
            // ChooseFolder. It is marked local.
            case 25:
                XamlUserType automationViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_25_AutomationView), StaticInitializer = new StaticInitializer(StaticInitializer_25_AutomationView) };
                automationViewType.AddMemberName("GlobalLibrary");
                automationViewType.AddMemberName("ChooseFolder");
                automationViewType.SetIsLocalType();
                xamlType = automationViewType;
                break;
            case 26:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Cases 27 and 30 are both stubs based on "System.MulticastDelegate", with only
            // StaticInitializer delegates. Case 28 takes "System.Delegate" as its base, and case
            // 29 takes "Object", forming one more base chain in the table. Neither 28 nor 29 is
            // flagged as a stub.
            case 27:
                XamlUserType funcType27 = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.MulticastDelegate")) { StaticInitializer = new StaticInitializer(StaticInitializer_27_Func) };
                funcType27.SetIsReturnTypeStub();
                xamlType = funcType27;
                break;
            case 28:
                xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Delegate")) { StaticInitializer = new StaticInitializer(StaticInitializer_28_MulticastDelegate) };
                break;
            case 29:
                xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object")) { StaticInitializer = new StaticInitializer(StaticInitializer_29_Delegate) };
                break;
            case 30:
                XamlUserType funcType30 = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.MulticastDelegate")) { StaticInitializer = new StaticInitializer(StaticInitializer_30_Func) };
                funcType30.SetIsReturnTypeStub();
                xamlType = funcType30;
                break;
            // Case 31 registers a Kind member name, and case 32, right after it, is a two-value
            // enum entry. Both are marked local. Like every other entry here, case 31 records only
            // the member's name, not its type.
            case 31:
                XamlUserType sectionHeaderType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_31_SectionHeader), StaticInitializer = new StaticInitializer(StaticInitializer_31_SectionHeader) };
                sectionHeaderType.AddMemberName("Title");
                sectionHeaderType.AddMemberName("Accessory");
                sectionHeaderType.AddMemberName("Kind");
                sectionHeaderType.AddMemberName("Glyph");
                sectionHeaderType.AddMemberName("Subtitle");
                sectionHeaderType.SetIsLocalType();
                xamlType = sectionHeaderType;
                break;
            case 32:
                XamlUserType sectionHeaderKindType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_32_SectionHeaderKind) };
                sectionHeaderKindType.AddEnumValue("Overline", Prefab.App.DesignSystem.SectionHeaderKind.Overline);
                sectionHeaderKindType.AddEnumValue("Heading", Prefab.App.DesignSystem.SectionHeaderKind.Heading);
                sectionHeaderKindType.SetIsLocalType();
                xamlType = sectionHeaderKindType;
                break;
            // Case 33 uses Panel as its base, as case 100 does. It registers five names, including
            // Columns, Spacing and Chosen, and has an Activator.
            case 33:
                XamlUserType choicePanelType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel")) { Activator = new Activator(Activate_33_ChoicePanel), StaticInitializer = new StaticInitializer(StaticInitializer_33_ChoicePanel) };
                choicePanelType.AddMemberName("Columns");
                choicePanelType.AddMemberName("StackBelow");
                choicePanelType.AddMemberName("Spacing");
                choicePanelType.AddMemberName("ArrowsChoose");
                choicePanelType.AddMemberName("Chosen");
                choicePanelType.SetIsLocalType();
                xamlType = choicePanelType;
                break;
            case 34:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 35 derives from RadioButton and sets no Activator, only a StaticInitializer.
            // Cases 36, 37 and 130 all use "Prefab.App.DesignSystem.ChoiceButton" as their base,
            // and each of those does have an Activator.
            case 35:
                XamlUserType choiceButtonType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButton")) { StaticInitializer = new StaticInitializer(StaticInitializer_35_ChoiceButton) };
                choiceButtonType.AddMemberName("Title");
                choiceButtonType.AddMemberName("Glyph");
                choiceButtonType.AddMemberName("Message");
                choiceButtonType.AddMemberName("ForcedState");
                choiceButtonType.SetIsLocalType();
                xamlType = choiceButtonType;
                break;
            // Case 36 registers no member names of its own. Apart from its activator and
            // initializer, it relies on the base resolved by name. Cases 37 and 130 are built the
            // same way.
            case 36:
                XamlUserType choiceTileType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Prefab.App.DesignSystem.ChoiceButton")) { Activator = new Activator(Activate_36_ChoiceTile), StaticInitializer = new StaticInitializer(StaticInitializer_36_ChoiceTile) };
                choiceTileType.SetIsLocalType();
                xamlType = choiceTileType;
                break;
            case 37:
                XamlUserType choiceCardType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Prefab.App.DesignSystem.ChoiceButton")) { Activator = new Activator(Activate_37_ChoiceCard), StaticInitializer = new StaticInitializer(StaticInitializer_37_ChoiceCard) };
                choiceCardType.SetIsLocalType();
                xamlType = choiceCardType;
                break;
            // Cases 38 through 42 share one shape. Each is based on UserControl, has an Activator
            // and a StaticInitializer, registers no member names, and is marked local. They differ
            // only in the delegates their slot numbers select.
            case 38:
                XamlUserType choiceSheetType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_38_ChoiceSheet), StaticInitializer = new StaticInitializer(StaticInitializer_38_ChoiceSheet) };
                choiceSheetType.SetIsLocalType();
                xamlType = choiceSheetType;
                break;
            case 39:
                XamlUserType frameSheetType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_39_FrameSheet), StaticInitializer = new StaticInitializer(StaticInitializer_39_FrameSheet) };
                frameSheetType.SetIsLocalType();
                xamlType = frameSheetType;
                break;
            case 40:
                XamlUserType promptSheetType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_40_PromptSheet), StaticInitializer = new StaticInitializer(StaticInitializer_40_PromptSheet) };
                promptSheetType.SetIsLocalType();
                xamlType = promptSheetType;
                break;
            case 41:
                XamlUserType inspectorSheetType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_41_InspectorSheet), StaticInitializer = new StaticInitializer(StaticInitializer_41_InspectorSheet) };
                inspectorSheetType.SetIsLocalType();
                xamlType = inspectorSheetType;
                break;
            case 42:
                XamlUserType librarySheetType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_42_LibrarySheet), StaticInitializer = new StaticInitializer(StaticInitializer_42_LibrarySheet) };
                librarySheetType.SetIsLocalType();
                xamlType = librarySheetType;
                break;
            // Case 43 registers 11 member names. Among them are MaxTitleLength and
            // MaxDescriptionLength; any limits they hold are not set here, since this entry
            // records names only.
            case 43:
                XamlUserType contentHeaderType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_43_ContentHeader), StaticInitializer = new StaticInitializer(StaticInitializer_43_ContentHeader) };
                contentHeaderType.AddMemberName("Glyph");
                contentHeaderType.AddMemberName("Title");
                contentHeaderType.AddMemberName("Description");
                contentHeaderType.AddMemberName("TitleLabel");
                contentHeaderType.AddMemberName("IsEditable");
                contentHeaderType.AddMemberName("Actions");
                contentHeaderType.AddMemberName("CloseLabel");
                contentHeaderType.AddMemberName("CloseToolTip");
                contentHeaderType.AddMemberName("DescriptionPrompt");
                contentHeaderType.AddMemberName("MaxTitleLength");
                contentHeaderType.AddMemberName("MaxDescriptionLength");
                contentHeaderType.SetIsLocalType();
                xamlType = contentHeaderType;
                break;
            // Case 44 is based on SelectorBar, which case 45 describes. Its content property
            // string names SelectorBar.Items rather than a member of its own, while it registers
            // only SelectedIndex. Case 45 sets the same content property string.
            case 44:
                XamlUserType tabBarType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SelectorBar")) { Activator = new Activator(Activate_44_PrefabTabBar), StaticInitializer = new StaticInitializer(StaticInitializer_44_PrefabTabBar) };
                tabBarType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.SelectorBar.Items");
                tabBarType.AddMemberName("SelectedIndex");
                tabBarType.SetIsLocalType();
                xamlType = tabBarType;
                break;
            // Case 45 derives from Control, registers Items and SelectedItem, and has an
            // Activator. It is not marked local.
            case 45:
                XamlUserType selectorBarType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_45_SelectorBar), StaticInitializer = new StaticInitializer(StaticInitializer_45_SelectorBar) };
                selectorBarType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.SelectorBar.Items");
                selectorBarType.AddMemberName("Items");
                selectorBarType.AddMemberName("SelectedItem");
                xamlType = selectorBarType;
                break;
            // Case 46 has the same collection-interface shape as case 9: a null base,
            // CollectionAdd through VectorAdd_46_IList, and the stub flag.
            case 46:
                XamlUserType listType46 = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_46_IList), CollectionAdd = new AddToCollection(VectorAdd_46_IList) };
                listType46.SetIsReturnTypeStub();
                xamlType = listType46;
                break;
            // Case 47 derives from ItemContainer (case 48), and case 50 derives from
            // SelectorBarItem (case 47). All three set the content property string
            // "Microsoft.UI.Xaml.Controls.ItemContainer.Child", so that one name repeats across a
            // two-level chain.
            case 47:
                XamlUserType selectorBarItemType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemContainer")) { Activator = new Activator(Activate_47_SelectorBarItem), StaticInitializer = new StaticInitializer(StaticInitializer_47_SelectorBarItem) };
                selectorBarItemType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                selectorBarItemType.AddMemberName("Icon");
                selectorBarItemType.AddMemberName("Text");
                xamlType = selectorBarItemType;
                break;
            case 48:
                XamlUserType itemContainerType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_48_ItemContainer), StaticInitializer = new StaticInitializer(StaticInitializer_48_ItemContainer) };
                itemContainerType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                itemContainerType.AddMemberName("Child");
                itemContainerType.AddMemberName("IsSelected");
                xamlType = itemContainerType;
                break;
            case 49:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 50 registers Glyph, Count and CountTint, is the local one of the three, and
            // reuses ItemContainer.Child as its content property.
            case 50:
                XamlUserType tabType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SelectorBarItem")) { Activator = new Activator(Activate_50_PrefabTab), StaticInitializer = new StaticInitializer(StaticInitializer_50_PrefabTab) };
                tabType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                tabType.AddMemberName("Glyph");
                tabType.AddMemberName("Count");
                tabType.AddMemberName("CountTint");
                tabType.SetIsLocalType();
                xamlType = tabType;
                break;
            // Case 51 derives from Button and registers eight names. Role and Size sit next to
            // enum entries 53 and 54, which hold PrefabButtonRole and PrefabButtonSize values.
            // This entry records only member names.
            case 51:
                XamlUserType buttonType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_51_PrefabButton), StaticInitializer = new StaticInitializer(StaticInitializer_51_PrefabButton) };
                buttonType.AddMemberName("Role");
                buttonType.AddMemberName("Size");
                buttonType.AddMemberName("Glyph");
                buttonType.AddMemberName("IconOnly");
                buttonType.AddMemberName("ShowsChevron");
                buttonType.AddMemberName("ForcedState");
                buttonType.AddMemberName("IsOn");
                buttonType.AddMemberName("IsDestructive");
                buttonType.SetIsLocalType();
                xamlType = buttonType;
                break;
            case 52:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 53 lists six PrefabButtonRole values, from Secondary to Link. Each string must
            // match its enum member by hand, as in every AddEnumValue call here.
            case 53:
                XamlUserType buttonRoleType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_53_PrefabButtonRole) };
                buttonRoleType.AddEnumValue("Secondary", Prefab.App.DesignSystem.PrefabButtonRole.Secondary);
                buttonRoleType.AddEnumValue("Primary", Prefab.App.DesignSystem.PrefabButtonRole.Primary);
                buttonRoleType.AddEnumValue("Quiet", Prefab.App.DesignSystem.PrefabButtonRole.Quiet);
                buttonRoleType.AddEnumValue("Toolbar", Prefab.App.DesignSystem.PrefabButtonRole.Toolbar);
                buttonRoleType.AddEnumValue("Destructive", Prefab.App.DesignSystem.PrefabButtonRole.Destructive);
                buttonRoleType.AddEnumValue("Link", Prefab.App.DesignSystem.PrefabButtonRole.Link);
                buttonRoleType.SetIsLocalType();
                xamlType = buttonRoleType;
                break;
            // Case 54 lists three PrefabButtonSize values: Regular, Small and Large. It is marked
            // local.
            case 54:
                XamlUserType buttonSizeType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_54_PrefabButtonSize) };
                buttonSizeType.AddEnumValue("Regular", Prefab.App.DesignSystem.PrefabButtonSize.Regular);
                buttonSizeType.AddEnumValue("Small", Prefab.App.DesignSystem.PrefabButtonSize.Small);
                buttonSizeType.AddEnumValue("Large", Prefab.App.DesignSystem.PrefabButtonSize.Large);
                buttonSizeType.SetIsLocalType();
                xamlType = buttonSizeType;
                break;
            // Case 55 derives from ContentControl with no member names. It has an Activator and is
            // marked local.
            case 55:
                XamlUserType floatingSurfaceType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) { Activator = new Activator(Activate_55_FloatingSurface), StaticInitializer = new StaticInitializer(StaticInitializer_55_FloatingSurface) };
                floatingSurfaceType.SetIsLocalType();
                xamlType = floatingSurfaceType;
                break;
            // Case 56 registers two names, Key and ShowsBraces. It is based on Control and marked
            // local.
            case 56:
                XamlUserType tokenChipType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_56_TokenChip), StaticInitializer = new StaticInitializer(StaticInitializer_56_TokenChip) };
                tokenChipType.AddMemberName("Key");
                tokenChipType.AddMemberName("ShowsBraces");
                tokenChipType.SetIsLocalType();
                xamlType = tokenChipType;
                break;
            // Case 57 registers five names, including Actions and IsCompact. It is based on
            // Control, has an Activator, and is marked local.
            case 57:
                XamlUserType emptyStateType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_57_EmptyState), StaticInitializer = new StaticInitializer(StaticInitializer_57_EmptyState) };
                emptyStateType.AddMemberName("Glyph");
                emptyStateType.AddMemberName("Title");
                emptyStateType.AddMemberName("Message");
                emptyStateType.AddMemberName("Actions");
                emptyStateType.AddMemberName("IsCompact");
                emptyStateType.SetIsLocalType();
                xamlType = emptyStateType;
                break;
            // Case 58 matches the sheet shape of cases 38 to 42: based on UserControl, with an
            // Activator and no member names.
            case 58:
                XamlUserType sidebarSheetType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_58_SidebarSheet), StaticInitializer = new StaticInitializer(StaticInitializer_58_SidebarSheet) };
                sidebarSheetType.SetIsLocalType();
                xamlType = sidebarSheetType;
                break;
            // Case 59 derives from ContentControl and registers five names, including IsExpanded,
            // a name also used by cases 12, 82 and 153.
            case 59:
                XamlUserType disclosureType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) { Activator = new Activator(Activate_59_Disclosure), StaticInitializer = new StaticInitializer(StaticInitializer_59_Disclosure) };
                disclosureType.AddMemberName("Title");
                disclosureType.AddMemberName("Glyph");
                disclosureType.AddMemberName("Summary");
                disclosureType.AddMemberName("SummaryIsWarning");
                disclosureType.AddMemberName("IsExpanded");
                disclosureType.SetIsLocalType();
                xamlType = disclosureType;
                break;
            // Case 60 derives from ContentControl with no names. Case 61 registers four names,
            // including Value and Tint.
            case 60:
                XamlUserType cardType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) { Activator = new Activator(Activate_60_Card), StaticInitializer = new StaticInitializer(StaticInitializer_60_Card) };
                cardType.SetIsLocalType();
                xamlType = cardType;
                break;
            case 61:
                XamlUserType statTileType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_61_StatTile), StaticInitializer = new StaticInitializer(StaticInitializer_61_StatTile) };
                statTileType.AddMemberName("Glyph");
                statTileType.AddMemberName("Value");
                statTileType.AddMemberName("Label");
                statTileType.AddMemberName("Tint");
                statTileType.SetIsLocalType();
                xamlType = statTileType;
                break;
            // Case 62 registers Text and Tint. Case 63 below derives from InfoBadge (case 64) and
            // adds only Tint.
            case 62:
                XamlUserType badgeType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_62_Badge), StaticInitializer = new StaticInitializer(StaticInitializer_62_Badge) };
                badgeType.AddMemberName("Text");
                badgeType.AddMemberName("Tint");
                badgeType.SetIsLocalType();
                xamlType = badgeType;
                break;
            case 63:
                XamlUserType countBadgeType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBadge")) { Activator = new Activator(Activate_63_CountBadge), StaticInitializer = new StaticInitializer(StaticInitializer_63_CountBadge) };
                countBadgeType.AddMemberName("Tint");
                countBadgeType.SetIsLocalType();
                xamlType = countBadgeType;
                break;
            // Case 64 registers TemplateSettings among three names. Case 66 is a stub based on
            // DependencyObject with only a StaticInitializer, the same shape as cases 119 and 121.
            case 64:
                XamlUserType infoBadgeType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_64_InfoBadge), StaticInitializer = new StaticInitializer(StaticInitializer_64_InfoBadge) };
                infoBadgeType.AddMemberName("Value");
                infoBadgeType.AddMemberName("IconSource");
                infoBadgeType.AddMemberName("TemplateSettings");
                xamlType = infoBadgeType;
                break;
            case 65:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 66:
                XamlUserType infoBadgeSettingsType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) { StaticInitializer = new StaticInitializer(StaticInitializer_66_InfoBadgeTemplateSettings) };
                infoBadgeSettingsType.SetIsReturnTypeStub();
                xamlType = infoBadgeSettingsType;
                break;
            case 67:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 68 registers Text, Kind and Accessory. Case 69 right after it is a two-value
            // InlineTipKind enum, Info and Warning.
            case 68:
                XamlUserType inlineTipType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_68_InlineTip), StaticInitializer = new StaticInitializer(StaticInitializer_68_InlineTip) };
                inlineTipType.AddMemberName("Text");
                inlineTipType.AddMemberName("Kind");
                inlineTipType.AddMemberName("Accessory");
                inlineTipType.SetIsLocalType();
                xamlType = inlineTipType;
                break;
            case 69:
                XamlUserType inlineTipKindType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_69_InlineTipKind) };
                inlineTipKindType.AddEnumValue("Info", Prefab.App.DesignSystem.InlineTipKind.Info);
                inlineTipKindType.AddEnumValue("Warning", Prefab.App.DesignSystem.InlineTipKind.Warning);
                inlineTipKindType.SetIsLocalType();
                xamlType = inlineTipKindType;
                break;
            // Case 70 registers four names, including Error and Layout. Case 71 lists the two
            // FormRowLayout values, Stacked and Trailing.
            case 70:
                XamlUserType formRowType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) { Activator = new Activator(Activate_70_FormRow), StaticInitializer = new StaticInitializer(StaticInitializer_70_FormRow) };
                formRowType.AddMemberName("Title");
                formRowType.AddMemberName("Help");
                formRowType.AddMemberName("Error");
                formRowType.AddMemberName("Layout");
                formRowType.SetIsLocalType();
                xamlType = formRowType;
                break;
            case 71:
                XamlUserType formRowLayoutType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_71_FormRowLayout) };
                formRowLayoutType.AddEnumValue("Stacked", Prefab.App.DesignSystem.FormRowLayout.Stacked);
                formRowLayoutType.AddEnumValue("Trailing", Prefab.App.DesignSystem.FormRowLayout.Trailing);
                formRowLayoutType.SetIsLocalType();
                xamlType = formRowLayoutType;
                break;
            // Case 72 is marked local and based on UserControl but sets no Activator, unlike the
            // other UserControl-based sheets in this switch. Only its StaticInitializer is
            // supplied.
            case 72:
                XamlUserType designSheetViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { StaticInitializer = new StaticInitializer(StaticInitializer_72_DesignSheetView) };
                designSheetViewType.SetIsLocalType();
                xamlType = designSheetViewType;
                break;
            // Case 73 registers 10 names. They include both Subtitle and SubtitleContent, and both
            // TitleContent and Tint/TintKey, each a separate registration.
            case 73:
                XamlUserType paneDetailHeaderType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_73_PaneDetailHeader), StaticInitializer = new StaticInitializer(StaticInitializer_73_PaneDetailHeader) };
                paneDetailHeaderType.AddMemberName("Title");
                paneDetailHeaderType.AddMemberName("Glyph");
                paneDetailHeaderType.AddMemberName("TileFill");
                paneDetailHeaderType.AddMemberName("SubtitleContent");
                paneDetailHeaderType.AddMemberName("Trailing");
                paneDetailHeaderType.AddMemberName("Subtitle");
                paneDetailHeaderType.AddMemberName("Tint");
                paneDetailHeaderType.AddMemberName("TintKey");
                paneDetailHeaderType.AddMemberName("TileFillKey");
                paneDetailHeaderType.AddMemberName("TitleContent");
                paneDetailHeaderType.SetIsLocalType();
                xamlType = paneDetailHeaderType;
                break;
            // Case 74 registers ShortcutHint, Text and PlaceholderText. It is based on Control and
            // marked local.
            case 74:
                XamlUserType searchFieldType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_74_SearchField), StaticInitializer = new StaticInitializer(StaticInitializer_74_SearchField) };
                searchFieldType.AddMemberName("ShortcutHint");
                searchFieldType.AddMemberName("Text");
                searchFieldType.AddMemberName("PlaceholderText");
                searchFieldType.SetIsLocalType();
                xamlType = searchFieldType;
                break;
            // Cases 75, 76 and 77 all derive from Button. Case 75 registers IsFilled, IsChosen and
            // IsOn; cases 76 and 77 register no names.
            case 75:
                XamlUserType panelRowButtonType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_75_PanelRowButton), StaticInitializer = new StaticInitializer(StaticInitializer_75_PanelRowButton) };
                panelRowButtonType.AddMemberName("IsFilled");
                panelRowButtonType.AddMemberName("IsChosen");
                panelRowButtonType.AddMemberName("IsOn");
                panelRowButtonType.SetIsLocalType();
                xamlType = panelRowButtonType;
                break;
            case 76:
                XamlUserType textLinkButtonType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_76_TextLinkButton), StaticInitializer = new StaticInitializer(StaticInitializer_76_TextLinkButton) };
                textLinkButtonType.SetIsLocalType();
                xamlType = textLinkButtonType;
                break;
            case 77:
                XamlUserType chipButtonType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_77_ChipButton), StaticInitializer = new StaticInitializer(StaticInitializer_77_ChipButton) };
                chipButtonType.SetIsLocalType();
                xamlType = chipButtonType;
                break;
            // Case 78 registers eight names, including IsRenamable and IsEditing. It is based on
            // Control and marked local.
            case 78:
                XamlUserType inspectorHeaderType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_78_InspectorHeader), StaticInitializer = new StaticInitializer(StaticInitializer_78_InspectorHeader) };
                inspectorHeaderType.AddMemberName("Glyph");
                inspectorHeaderType.AddMemberName("Title");
                inspectorHeaderType.AddMemberName("TitleLabel");
                inspectorHeaderType.AddMemberName("IsRenamable");
                inspectorHeaderType.AddMemberName("Subtitle");
                inspectorHeaderType.AddMemberName("Tint");
                inspectorHeaderType.AddMemberName("Accessory");
                inspectorHeaderType.AddMemberName("IsEditing");
                inspectorHeaderType.SetIsLocalType();
                xamlType = inspectorHeaderType;
                break;
            // Case 79 names Segments as its fully qualified content property and registers that
            // same name. Case 80 after it is another null-base collection stub with
            // VectorAdd_80_IList.
            case 79:
                XamlUserType destinationSwitcherType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_79_DestinationSwitcher), StaticInitializer = new StaticInitializer(StaticInitializer_79_DestinationSwitcher) };
                destinationSwitcherType.SetContentPropertyName("Prefab.App.DesignSystem.DestinationSwitcher.Segments");
                destinationSwitcherType.AddMemberName("Segments");
                destinationSwitcherType.SetIsLocalType();
                xamlType = destinationSwitcherType;
                break;
            case 80:
                XamlUserType listType80 = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_80_IList), CollectionAdd = new AddToCollection(VectorAdd_80_IList) };
                listType80.SetIsReturnTypeStub();
                xamlType = listType80;
                break;
            // Case 81 derives from Button and registers Title, Glyph and IsSelected.
            case 81:
                XamlUserType destinationSegmentType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_81_DestinationSegment), StaticInitializer = new StaticInitializer(StaticInitializer_81_DestinationSegment) };
                destinationSegmentType.AddMemberName("Title");
                destinationSegmentType.AddMemberName("Glyph");
                destinationSegmentType.AddMemberName("IsSelected");
                destinationSegmentType.SetIsLocalType();
                xamlType = destinationSegmentType;
                break;
            // Case 82 derives from Button and registers four names, among them IsFoldable and
            // IsExpanded.
            case 82:
                XamlUserType sidebarSectionHeaderType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_82_SidebarSectionHeader), StaticInitializer = new StaticInitializer(StaticInitializer_82_SidebarSectionHeader) };
                sidebarSectionHeaderType.AddMemberName("Title");
                sidebarSectionHeaderType.AddMemberName("Count");
                sidebarSectionHeaderType.AddMemberName("IsFoldable");
                sidebarSectionHeaderType.AddMemberName("IsExpanded");
                sidebarSectionHeaderType.SetIsLocalType();
                xamlType = sidebarSectionHeaderType;
                break;
            // Case 83 derives from ListView and registers three focus and window names. Case 146
            // is also based on ListView but registers none.
            case 83:
                XamlUserType sidebarListType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListView")) { Activator = new Activator(Activate_83_SidebarList), StaticInitializer = new StaticInitializer(StaticInitializer_83_SidebarList) };
                sidebarListType.AddMemberName("ForcedListFocus");
                sidebarListType.AddMemberName("IsWindowActive");
                sidebarListType.AddMemberName("IsListFocused");
                sidebarListType.SetIsLocalType();
                xamlType = sidebarListType;
                break;
            case 84:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 85:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 86 derives from ListViewItem, as case 14 does, but registers no member names.
            case 86:
                XamlUserType sidebarRowType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem")) { Activator = new Activator(Activate_86_SidebarRow), StaticInitializer = new StaticInitializer(StaticInitializer_86_SidebarRow) };
                sidebarRowType.SetIsLocalType();
                xamlType = sidebarRowType;
                break;
            // Case 87 registers Emphasis among five names. Case 88 lists four SidebarRowEmphasis
            // values: None, Key, Selected and Inactive.
            case 87:
                XamlUserType sidebarItemLabelType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_87_SidebarItemLabel), StaticInitializer = new StaticInitializer(StaticInitializer_87_SidebarItemLabel) };
                sidebarItemLabelType.AddMemberName("Title");
                sidebarItemLabelType.AddMemberName("Subtitle");
                sidebarItemLabelType.AddMemberName("Badge");
                sidebarItemLabelType.AddMemberName("Glyph");
                sidebarItemLabelType.AddMemberName("Emphasis");
                sidebarItemLabelType.SetIsLocalType();
                xamlType = sidebarItemLabelType;
                break;
            case 88:
                XamlUserType sidebarRowEmphasisType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_88_SidebarRowEmphasis) };
                sidebarRowEmphasisType.AddEnumValue("None", Prefab.App.DesignSystem.SidebarRowEmphasis.None);
                sidebarRowEmphasisType.AddEnumValue("Key", Prefab.App.DesignSystem.SidebarRowEmphasis.Key);
                sidebarRowEmphasisType.AddEnumValue("Selected", Prefab.App.DesignSystem.SidebarRowEmphasis.Selected);
                sidebarRowEmphasisType.AddEnumValue("Inactive", Prefab.App.DesignSystem.SidebarRowEmphasis.Inactive);
                sidebarRowEmphasisType.SetIsLocalType();
                xamlType = sidebarRowEmphasisType;
                break;
            // Case 89 derives from Button and registers five names, sharing Glyph, Value, Label
            // and Tint with case 61 and IsChosen with case 75.
            case 89:
                XamlUserType globalsTileType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_89_GlobalsTile), StaticInitializer = new StaticInitializer(StaticInitializer_89_GlobalsTile) };
                globalsTileType.AddMemberName("Glyph");
                globalsTileType.AddMemberName("Value");
                globalsTileType.AddMemberName("Label");
                globalsTileType.AddMemberName("Tint");
                globalsTileType.AddMemberName("IsChosen");
                globalsTileType.SetIsLocalType();
                xamlType = globalsTileType;
                break;
            // Case 90 registers one name, SelectedTab; case 112 also registers SelectedTab among
            // its six.
            case 90:
                XamlUserType globalsViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_90_GlobalsView), StaticInitializer = new StaticInitializer(StaticInitializer_90_GlobalsView) };
                globalsViewType.AddMemberName("SelectedTab");
                globalsViewType.SetIsLocalType();
                xamlType = globalsViewType;
                break;
            // Case 91 derives from GridView. Case 94 derives from GridViewItem, and cases 93 and
            // 98 derive from case 94's type.
            case 91:
                XamlUserType libraryGalleryType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.GridView")) { Activator = new Activator(Activate_91_LibraryGallery), StaticInitializer = new StaticInitializer(StaticInitializer_91_LibraryGallery) };
                libraryGalleryType.SetIsLocalType();
                xamlType = libraryGalleryType;
                break;
            case 92:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 93 names "Prefab.App.Library.LibraryItem" as its base even though that type's
            // own case, 94, comes later. A base is fetched by name, not by its position in the
            // switch.
            case 93:
                XamlUserType libraryRowType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Prefab.App.Library.LibraryItem")) { Activator = new Activator(Activate_93_LibraryRow), StaticInitializer = new StaticInitializer(StaticInitializer_93_LibraryRow) };
                libraryRowType.SetIsLocalType();
                xamlType = libraryRowType;
                break;
            // Case 94 registers 12 names, including Id, Row and IsFavourite. It sets no Activator,
            // so it can serve as a base here without itself being given a creation delegate.
            case 94:
                XamlUserType libraryItemType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.GridViewItem")) { StaticInitializer = new StaticInitializer(StaticInitializer_94_LibraryItem) };
                libraryItemType.AddMemberName("Title");
                libraryItemType.AddMemberName("Foot");
                libraryItemType.AddMemberName("Since");
                libraryItemType.AddMemberName("Description");
                libraryItemType.AddMemberName("ForcedState");
                libraryItemType.AddMemberName("FirstTag");
                libraryItemType.AddMemberName("SecondTag");
                libraryItemType.AddMemberName("IsFavourite");
                libraryItemType.AddMemberName("ShowsStarter");
                libraryItemType.AddMemberName("Id");
                libraryItemType.AddMemberName("Row");
                libraryItemType.AddMemberName("Glyph");
                libraryItemType.SetIsLocalType();
                xamlType = libraryItemType;
                break;
            case 95:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 96, initialized by StaticInitializer_96_Guid, is a stub based on
            // System.ValueType. It has no member names.
            case 96:
                XamlUserType guidType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType")) { StaticInitializer = new StaticInitializer(StaticInitializer_96_Guid) };
                guidType.SetIsReturnTypeStub();
                xamlType = guidType;
                break;
            // Case 97 is the one entry flagged both as a return-type stub and as local. Its base
            // is "Object", and it has only a StaticInitializer.
            case 97:
                XamlUserType templateRowType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object")) { StaticInitializer = new StaticInitializer(StaticInitializer_97_TemplateRow) };
                templateRowType.SetIsReturnTypeStub();
                templateRowType.SetIsLocalType();
                xamlType = templateRowType;
                break;
            // Case 98 mirrors case 93: based on LibraryItem, with an Activator, no names of its
            // own, and marked local.
            case 98:
                XamlUserType libraryCardType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Prefab.App.Library.LibraryItem")) { Activator = new Activator(Activate_98_LibraryCard), StaticInitializer = new StaticInitializer(StaticInitializer_98_LibraryCard) };
                libraryCardType.SetIsLocalType();
                xamlType = libraryCardType;
                break;
            // Case 99 registers Size, Glyph, Fill and Tint. Case 100 is based on Panel with no
            // names.
            case 99:
                XamlUserType paneTileType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_99_PaneTile), StaticInitializer = new StaticInitializer(StaticInitializer_99_PaneTile) };
                paneTileType.AddMemberName("Size");
                paneTileType.AddMemberName("Glyph");
                paneTileType.AddMemberName("Fill");
                paneTileType.AddMemberName("Tint");
                paneTileType.SetIsLocalType();
                xamlType = paneTileType;
                break;
            case 100:
                XamlUserType titleAccessoryPanelType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel")) { Activator = new Activator(Activate_100_TitleAccessoryPanel), StaticInitializer = new StaticInitializer(StaticInitializer_100_TitleAccessoryPanel) };
                titleAccessoryPanelType.SetIsLocalType();
                xamlType = titleAccessoryPanelType;
                break;
            // Cases 101 and 102 derive from UserControl. Case 102 registers three names, including
            // IsWindowActive, also registered by case 83.
            case 101:
                XamlUserType libraryViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_101_LibraryView), StaticInitializer = new StaticInitializer(StaticInitializer_101_LibraryView) };
                libraryViewType.SetIsLocalType();
                xamlType = libraryViewType;
                break;
            case 102:
                XamlUserType sidebarViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_102_SidebarView), StaticInitializer = new StaticInitializer(StaticInitializer_102_SidebarView) };
                sidebarViewType.AddMemberName("NewTemplateTarget");
                sidebarViewType.AddMemberName("LibraryTarget");
                sidebarViewType.AddMemberName("IsWindowActive");
                sidebarViewType.SetIsLocalType();
                xamlType = sidebarViewType;
                break;
            case 103:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 104 derives from UserControl and case 105 from Grid. Both have activators and
            // no member names.
            case 104:
                XamlUserType resizeHandleType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_104_ResizeHandle), StaticInitializer = new StaticInitializer(StaticInitializer_104_ResizeHandle) };
                resizeHandleType.SetIsLocalType();
                xamlType = resizeHandleType;
                break;
            case 105:
                XamlUserType tourOverlayType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Grid")) { Activator = new Activator(Activate_105_TourOverlay), StaticInitializer = new StaticInitializer(StaticInitializer_105_TourOverlay) };
                tourOverlayType.SetIsLocalType();
                xamlType = tourOverlayType;
                break;
            case 106:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 107 names MenuBar.Items as its content property and registers Items. Case 108
            // is the null-base collection stub with VectorAdd_108_IList. Neither is marked local.
            case 107:
                XamlUserType menuBarType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_107_MenuBar), StaticInitializer = new StaticInitializer(StaticInitializer_107_MenuBar) };
                menuBarType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBar.Items");
                menuBarType.AddMemberName("Items");
                xamlType = menuBarType;
                break;
            case 108:
                XamlUserType listType108 = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_108_IList), CollectionAdd = new AddToCollection(VectorAdd_108_IList) };
                listType108.SetIsReturnTypeStub();
                xamlType = listType108;
                break;
            // Case 109 sets MenuBarItem.Items as its content property and registers Items and
            // Title. Case 110 repeats the collection-stub shape.
            case 109:
                XamlUserType menuBarItemType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_109_MenuBarItem), StaticInitializer = new StaticInitializer(StaticInitializer_109_MenuBarItem) };
                menuBarItemType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBarItem.Items");
                menuBarItemType.AddMemberName("Items");
                menuBarItemType.AddMemberName("Title");
                xamlType = menuBarItemType;
                break;
            case 110:
                XamlUserType listType110 = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_110_IList), CollectionAdd = new AddToCollection(VectorAdd_110_IList) };
                listType110.SetIsReturnTypeStub();
                xamlType = listType110;
                break;
            case 111:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 112 registers six names, from SelectedTab to CanPasteNodes. Case 128 registers
            // five similar zoom, selection and paste names of its own.
            case 112:
                XamlUserType structureViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_112_StructureView), StaticInitializer = new StaticInitializer(StaticInitializer_112_StructureView) };
                structureViewType.AddMemberName("SelectedTab");
                structureViewType.AddMemberName("IsCanvasShowing");
                structureViewType.AddMemberName("CanZoomIn");
                structureViewType.AddMemberName("CanZoomOut");
                structureViewType.AddMemberName("HasNodeSelection");
                structureViewType.AddMemberName("CanPasteNodes");
                structureViewType.SetIsLocalType();
                xamlType = structureViewType;
                break;
            // Case 113 is a UserControl entry with an Activator and no names, marked local.
            case 113:
                XamlUserType settingsViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_113_SettingsView), StaticInitializer = new StaticInitializer(StaticInitializer_113_SettingsView) };
                settingsViewType.SetIsLocalType();
                xamlType = settingsViewType;
                break;
            // Case 114 registers 14 names and names InfoBar.Content as its content property. Its
            // Severity and TemplateSettings names sit beside enum case 115 and stub case 119.
            case 114:
                XamlUserType infoBarType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_114_InfoBar), StaticInitializer = new StaticInitializer(StaticInitializer_114_InfoBar) };
                infoBarType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                infoBarType.AddMemberName("Content");
                infoBarType.AddMemberName("IsOpen");
                infoBarType.AddMemberName("Severity");
                infoBarType.AddMemberName("IsClosable");
                infoBarType.AddMemberName("ActionButton");
                infoBarType.AddMemberName("CloseButtonCommand");
                infoBarType.AddMemberName("CloseButtonCommandParameter");
                infoBarType.AddMemberName("CloseButtonStyle");
                infoBarType.AddMemberName("ContentTemplate");
                infoBarType.AddMemberName("IconSource");
                infoBarType.AddMemberName("IsIconVisible");
                infoBarType.AddMemberName("Message");
                infoBarType.AddMemberName("TemplateSettings");
                infoBarType.AddMemberName("Title");
                xamlType = infoBarType;
                break;
            // Case 115 lists four InfoBarSeverity values. Like cases 138 and 143, it is an enum
            // entry that is not marked local.
            case 115:
                XamlUserType infoBarSeverityType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_115_InfoBarSeverity) };
                infoBarSeverityType.AddEnumValue("Informational", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                infoBarSeverityType.AddEnumValue("Success", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                infoBarSeverityType.AddEnumValue("Warning", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                infoBarSeverityType.AddEnumValue("Error", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                xamlType = infoBarSeverityType;
                break;
            // Cases 116 to 118 are bare entries holding only the table name and type.
            case 116:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 117:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 118:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 119 is a stub based on DependencyObject with only a StaticInitializer.
            case 119:
                XamlUserType infoBarSettingsType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) { StaticInitializer = new StaticInitializer(StaticInitializer_119_InfoBarTemplateSettings) };
                infoBarSettingsType.SetIsReturnTypeStub();
                xamlType = infoBarSettingsType;
                break;
            // Case 120 registers six names, including Minimum, Maximum and Value. It has an
            // Activator and is not marked local.
            case 120:
                XamlUserType progressRingType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_120_ProgressRing), StaticInitializer = new StaticInitializer(StaticInitializer_120_ProgressRing) };
                progressRingType.AddMemberName("IsActive");
                progressRingType.AddMemberName("IsIndeterminate");
                progressRingType.AddMemberName("Maximum");
                progressRingType.AddMemberName("Minimum");
                progressRingType.AddMemberName("TemplateSettings");
                progressRingType.AddMemberName("Value");
                xamlType = progressRingType;
                break;
            // Case 121 repeats the DependencyObject stub shape used by cases 66 and 119.
            case 121:
                XamlUserType progressRingSettingsType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) { StaticInitializer = new StaticInitializer(StaticInitializer_121_ProgressRingTemplateSettings) };
                progressRingSettingsType.SetIsReturnTypeStub();
                xamlType = progressRingSettingsType;
                break;
            // Case 122 derives from Canvas, as case 144 does. Each has an Activator, no names, and
            // the local flag.
            case 122:
                XamlUserType canvasGridType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Canvas")) { Activator = new Activator(Activate_122_CanvasGrid), StaticInitializer = new StaticInitializer(StaticInitializer_122_CanvasGrid) };
                canvasGridType.SetIsLocalType();
                xamlType = canvasGridType;
                break;
            case 123:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 124 is the one entry based on "Microsoft.UI.Xaml.Window". It has an Activator
            // and a StaticInitializer and is marked local.
            case 124:
                XamlUserType mainWindowType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window")) { Activator = new Activator(Activate_124_MainWindow), StaticInitializer = new StaticInitializer(StaticInitializer_124_MainWindow) };
                mainWindowType.SetIsLocalType();
                xamlType = mainWindowType;
                break;
            case 125:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Cases 126 and 127 are based on UserControl and ContentControl. Both are local and
            // register no names.
            case 126:
                XamlUserType placeholdersViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_126_PlaceholdersView), StaticInitializer = new StaticInitializer(StaticInitializer_126_PlaceholdersView) };
                placeholdersViewType.SetIsLocalType();
                xamlType = placeholdersViewType;
                break;
            case 127:
                XamlUserType canvasSurfaceType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) { Activator = new Activator(Activate_127_CanvasSurface), StaticInitializer = new StaticInitializer(StaticInitializer_127_CanvasSurface) };
                canvasSurfaceType.SetIsLocalType();
                xamlType = canvasSurfaceType;
                break;
            // Case 128 registers CanZoomIn, CanZoomOut, HasTemplate, HasSelection and CanPaste.
            // Case 129 is a UserControl with no names.
            case 128:
                XamlUserType structureCanvasType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_128_StructureCanvas), StaticInitializer = new StaticInitializer(StaticInitializer_128_StructureCanvas) };
                structureCanvasType.AddMemberName("CanZoomIn");
                structureCanvasType.AddMemberName("CanZoomOut");
                structureCanvasType.AddMemberName("HasTemplate");
                structureCanvasType.AddMemberName("HasSelection");
                structureCanvasType.AddMemberName("CanPaste");
                structureCanvasType.SetIsLocalType();
                xamlType = structureCanvasType;
                break;
            case 129:
                XamlUserType structurePanelType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) { Activator = new Activator(Activate_129_StructurePanel), StaticInitializer = new StaticInitializer(StaticInitializer_129_StructurePanel) };
                structurePanelType.SetIsLocalType();
                xamlType = structurePanelType;
                break;
            // Case 130 is the third ChoiceButton-based entry after 36 and 37, built the same way.
            case 130:
                XamlUserType choiceSegmentType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Prefab.App.DesignSystem.ChoiceButton")) { Activator = new Activator(Activate_130_ChoiceSegment), StaticInitializer = new StaticInitializer(StaticInitializer_130_ChoiceSegment) };
                choiceSegmentType.SetIsLocalType();
                xamlType = choiceSegmentType;
                break;
            // Case 131 derives from Button, with an Activator and no names.
            case 131:
                XamlUserType disclosureHeadingType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_131_DisclosureHeading), StaticInitializer = new StaticInitializer(StaticInitializer_131_DisclosureHeading) };
                disclosureHeadingType.SetIsLocalType();
                xamlType = disclosureHeadingType;
                break;
            // Case 132 registers 11 names. Layout, ScrollView, ItemTransitionProvider,
            // SelectionMode and VerticalScrollController sit near entries 133, 136, 135, 138 and
            // 139.
            case 132:
                XamlUserType itemsViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { Activator = new Activator(Activate_132_ItemsView), StaticInitializer = new StaticInitializer(StaticInitializer_132_ItemsView) };
                itemsViewType.AddMemberName("ItemsSource");
                itemsViewType.AddMemberName("Layout");
                itemsViewType.AddMemberName("CurrentItemIndex");
                itemsViewType.AddMemberName("IsItemInvokedEnabled");
                itemsViewType.AddMemberName("ItemTemplate");
                itemsViewType.AddMemberName("ItemTransitionProvider");
                itemsViewType.AddMemberName("ScrollView");
                itemsViewType.AddMemberName("SelectedItem");
                itemsViewType.AddMemberName("SelectedItems");
                itemsViewType.AddMemberName("SelectionMode");
                itemsViewType.AddMemberName("VerticalScrollController");
                xamlType = itemsViewType;
                break;
            // Case 133 is based on DependencyObject and registers IndexBasedLayoutOrientation,
            // with no Activator. Case 141 uses it as a base, and case 140 builds on 141.
            case 133:
                XamlUserType layoutType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) { StaticInitializer = new StaticInitializer(StaticInitializer_133_Layout) };
                layoutType.AddMemberName("IndexBasedLayoutOrientation");
                xamlType = layoutType;
                break;
            case 134:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 135 is a stub based on "Object" with only a StaticInitializer.
            case 135:
                XamlUserType transitionProviderType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object")) { StaticInitializer = new StaticInitializer(StaticInitializer_135_ItemCollectionTransitionProvider) };
                transitionProviderType.SetIsReturnTypeStub();
                xamlType = transitionProviderType;
                break;
            // Case 136 is flagged as a stub yet still sets a content property and registers
            // Content, so the two kinds of setup are not exclusive.
            case 136:
                XamlUserType scrollViewType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) { StaticInitializer = new StaticInitializer(StaticInitializer_136_ScrollView) };
                scrollViewType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ScrollView.Content");
                scrollViewType.AddMemberName("Content");
                scrollViewType.SetIsReturnTypeStub();
                xamlType = scrollViewType;
                break;
            // Case 137 has a null base like the list entries, but it sets no CollectionAdd
            // delegate. Only a StaticInitializer and the stub flag are given.
            case 137:
                XamlUserType readOnlyListType = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_137_IReadOnlyList) };
                readOnlyListType.SetIsReturnTypeStub();
                xamlType = readOnlyListType;
                break;
            // Case 138 lists four ItemsViewSelectionMode values: None, Single, Multiple and
            // Extended.
            case 138:
                XamlUserType selectionModeType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_138_ItemsViewSelectionMode) };
                selectionModeType.AddEnumValue("None", Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.None);
                selectionModeType.AddEnumValue("Single", Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Single);
                selectionModeType.AddEnumValue("Multiple", Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Multiple);
                selectionModeType.AddEnumValue("Extended", Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Extended);
                xamlType = selectionModeType;
                break;
            // Case 139 has a null base and is a stub with only a StaticInitializer.
            case 139:
                XamlUserType scrollControllerType = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_139_IScrollController) };
                scrollControllerType.SetIsReturnTypeStub();
                xamlType = scrollControllerType;
                break;
            // Case 140 derives from VirtualizingLayout (case 141) and registers Orientation and
            // Spacing.
            case 140:
                XamlUserType stackLayoutType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout")) { Activator = new Activator(Activate_140_StackLayout), StaticInitializer = new StaticInitializer(StaticInitializer_140_StackLayout) };
                stackLayoutType.AddMemberName("Orientation");
                stackLayoutType.AddMemberName("Spacing");
                xamlType = stackLayoutType;
                break;
            // Case 141 derives from Layout and has an Activator but registers no names.
            case 141:
                xamlType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout")) { Activator = new Activator(Activate_141_VirtualizingLayout), StaticInitializer = new StaticInitializer(StaticInitializer_141_VirtualizingLayout) };
                break;
            case 142:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 143 lists three IndexBasedLayoutOrientation values: None, TopToBottom and
            // LeftToRight.
            case 143:
                XamlUserType orientationType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum")) { StaticInitializer = new StaticInitializer(StaticInitializer_143_IndexBasedLayoutOrientation) };
                orientationType.AddEnumValue("None", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                orientationType.AddEnumValue("TopToBottom", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                orientationType.AddEnumValue("LeftToRight", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                xamlType = orientationType;
                break;
            // Case 144 derives from Canvas. It has an Activator and is marked local.
            case 144:
                XamlUserType gridPatternType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Canvas")) { Activator = new Activator(Activate_144_GridPattern), StaticInitializer = new StaticInitializer(StaticInitializer_144_GridPattern) };
                gridPatternType.SetIsLocalType();
                xamlType = gridPatternType;
                break;
            // Case 145 is based on Button and case 146 on ListView. Both are local with activators
            // and no names.
            case 145:
                XamlUserType paneSectionFoldType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) { Activator = new Activator(Activate_145_PaneSectionFold), StaticInitializer = new StaticInitializer(StaticInitializer_145_PaneSectionFold) };
                paneSectionFoldType.SetIsLocalType();
                xamlType = paneSectionFoldType;
                break;
            case 146:
                XamlUserType paneRowsListType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListView")) { Activator = new Activator(Activate_146_PaneRowsList), StaticInitializer = new StaticInitializer(StaticInitializer_146_PaneRowsList) };
                paneRowsListType.SetIsLocalType();
                xamlType = paneRowsListType;
                break;
            case 147:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            case 148:
                xamlType = new XamlSystemBaseType(typeName, type);
                break;
            // Case 149 is based on System.ValueType and registers Left, Top, Right and Bottom.
            // Cases 150 and 151 follow the same pattern with four names each and no Activator.
            case 149:
                XamlUserType thicknessType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType")) { StaticInitializer = new StaticInitializer(StaticInitializer_149_Thickness) };
                thicknessType.AddMemberName("Left");
                thicknessType.AddMemberName("Top");
                thicknessType.AddMemberName("Right");
                thicknessType.AddMemberName("Bottom");
                xamlType = thicknessType;
                break;
            // Case 150 lists the four corners, starting at TopLeft and running clockwise.
            case 150:
                XamlUserType cornerRadiusType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType")) { StaticInitializer = new StaticInitializer(StaticInitializer_150_CornerRadius) };
                cornerRadiusType.AddMemberName("TopLeft");
                cornerRadiusType.AddMemberName("TopRight");
                cornerRadiusType.AddMemberName("BottomRight");
                cornerRadiusType.AddMemberName("BottomLeft");
                xamlType = cornerRadiusType;
                break;
            // Case 151 registers A, R, G and B.
            case 151:
                XamlUserType colorType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType")) { StaticInitializer = new StaticInitializer(StaticInitializer_151_Color) };
                colorType.AddMemberName("A");
                colorType.AddMemberName("R");
                colorType.AddMemberName("G");
                colorType.AddMemberName("B");
                xamlType = colorType;
                break;
            // Case 152, initialized by StaticInitializer_152_Byte, is a ValueType-based stub with
            // no names.
            case 152:
                XamlUserType byteType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType")) { StaticInitializer = new StaticInitializer(StaticInitializer_152_Byte) };
                byteType.SetIsReturnTypeStub();
                xamlType = byteType;
                break;
            // Case 153 is the one entry that calls SetIsBindable. It registers seven names,
            // including Children and Parent, and has an Activator.
            case 153:
                XamlUserType treeViewNodeType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) { Activator = new Activator(Activate_153_TreeViewNode), StaticInitializer = new StaticInitializer(StaticInitializer_153_TreeViewNode) };
                treeViewNodeType.AddMemberName("Children");
                treeViewNodeType.AddMemberName("Content");
                treeViewNodeType.AddMemberName("Depth");
                treeViewNodeType.AddMemberName("HasChildren");
                treeViewNodeType.AddMemberName("HasUnrealizedChildren");
                treeViewNodeType.AddMemberName("IsExpanded");
                treeViewNodeType.AddMemberName("Parent");
                treeViewNodeType.SetIsBindable();
                xamlType = treeViewNodeType;
                break;
            // Case 154 is the last case, the same collection-stub shape as case 9, with
            // VectorAdd_154_IList.
            case 154:
                XamlUserType listType154 = new XamlUserType(this, typeName, type, null) { StaticInitializer = new StaticInitializer(StaticInitializer_154_IList), CollectionAdd = new AddToCollection(VectorAdd_154_IList) };
                listType154.SetIsReturnTypeStub();
                xamlType = listType154;
                break;
            }
            // Returns the object built by the matching case. For an index with no case, it returns
            // the null set at the start, and callers get no exception from this method itself.
            return xamlType;
        }
    }
}
