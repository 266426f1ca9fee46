using System.CodeDom.Compiler;
using System.Collections.Generic;


namespace Prefab.App.Prefab_App_XamlTypeInfo
{
internal partial class XamlTypeInfoProvider 
{
        private void set_196_InfoBar_Severity(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
        }
        private object get_197_InfoBar_IsClosable(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable;
        }
        private void set_197_InfoBar_IsClosable(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable = (bool)Value;
        }
        private object get_198_InfoBar_ActionButton(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton;
        }
        private void set_198_InfoBar_ActionButton(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
        }
        private object get_199_InfoBar_CloseButtonCommand(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand;
        }
        private void set_199_InfoBar_CloseButtonCommand(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_200_InfoBar_CloseButtonCommandParameter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter;
        }
        private void set_200_InfoBar_CloseButtonCommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter = Value;
        }
        private object get_201_InfoBar_CloseButtonStyle(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle;
        }
        private void set_201_InfoBar_CloseButtonStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object get_202_InfoBar_ContentTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate;
        }
        private void set_202_InfoBar_ContentTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_203_InfoBar_IconSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource;
        }
        private void set_203_InfoBar_IconSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        private object get_204_InfoBar_IsIconVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible;
        }
        private void set_204_InfoBar_IsIconVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible = (bool)Value;
        }
        private object get_205_InfoBar_Message(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message;
        }
        private void set_205_InfoBar_Message(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message = (string)Value;
        }
        private object get_206_InfoBar_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).TemplateSettings;
        }
        private object get_207_InfoBar_Title(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title;
        }
        private void set_207_InfoBar_Title(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title = (string)Value;
        }
        private object get_208_ProgressRing_IsActive(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive;
        }
        private void set_208_ProgressRing_IsActive(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (bool)Value;
        }
        private object get_209_ProgressRing_IsIndeterminate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate;
        }
        private void set_209_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (bool)Value;
        }
        private object get_210_ProgressRing_Maximum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum;
        }
        private void set_210_ProgressRing_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (double)Value;
        }
        private object get_211_ProgressRing_Minimum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum;
        }
        private void set_211_ProgressRing_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (double)Value;
        }
        private object get_212_ProgressRing_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings;
        }
        private object get_213_ProgressRing_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value;
        }
        private void set_213_ProgressRing_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (double)Value;
        }
        private object get_214_StructureCanvas_CanZoomIn(object instance)
        {
            return ((global::Prefab.App.Structure.StructureCanvas)instance).CanZoomIn;
        }
        private object get_215_StructureCanvas_CanZoomOut(object instance)
        {
            return ((global::Prefab.App.Structure.StructureCanvas)instance).CanZoomOut;
        }
        private object get_216_StructureCanvas_HasTemplate(object instance)
        {
            return ((global::Prefab.App.Structure.StructureCanvas)instance).HasTemplate;
        }
        private object get_217_StructureCanvas_HasSelection(object instance)
        {
            return ((global::Prefab.App.Structure.StructureCanvas)instance).HasSelection;
        }
        private object get_218_StructureCanvas_CanPaste(object instance)
        {
            return ((global::Prefab.App.Structure.StructureCanvas)instance).CanPaste;
        }
        private object get_219_ItemsView_ItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemsSource;
        }
        private void set_219_ItemsView_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemsSource = Value;
        }
        private object get_220_ItemsView_Layout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).Layout;
        }
        private void set_220_ItemsView_Layout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).Layout = (global::Microsoft.UI.Xaml.Controls.Layout)Value;
        }
        private object get_221_ItemsView_CurrentItemIndex(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).CurrentItemIndex;
        }
        private object get_222_ItemsView_IsItemInvokedEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).IsItemInvokedEnabled;
        }
        private void set_222_ItemsView_IsItemInvokedEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).IsItemInvokedEnabled = (bool)Value;
        }
        private object get_223_ItemsView_ItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemTemplate;
        }
        private void set_223_ItemsView_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemTemplate = (global::Microsoft.UI.Xaml.IElementFactory)Value;
        }
        private object get_224_ItemsView_ItemTransitionProvider(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemTransitionProvider;
        }
        private void set_224_ItemsView_ItemTransitionProvider(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemTransitionProvider = (global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider)Value;
        }
        private object get_225_ItemsView_ScrollView(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ScrollView;
        }
        private object get_226_ScrollView_Content(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).Content;
        }
        private void set_226_ScrollView_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).Content = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_227_ItemsView_SelectedItem(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).SelectedItem;
        }
        private object get_228_ItemsView_SelectedItems(object instance)
        {
            return (global::System.Collections.Generic.IReadOnlyList<object>)((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).SelectedItems;
        }
        private object get_229_ItemsView_SelectionMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).SelectionMode;
        }
        private void set_229_ItemsView_SelectionMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).SelectionMode = (global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode)Value;
        }
        private object get_230_ItemsView_VerticalScrollController(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).VerticalScrollController;
        }
        private void set_230_ItemsView_VerticalScrollController(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).VerticalScrollController = (global::Microsoft.UI.Xaml.Controls.Primitives.IScrollController)Value;
        }
        private object get_231_StackLayout_Orientation(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Orientation;
        }
        private void set_231_StackLayout_Orientation(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }
        private object get_232_StackLayout_Spacing(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Spacing;
        }
        private void set_232_StackLayout_Spacing(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Spacing = (double)Value;
        }
        private object get_233_Layout_IndexBasedLayoutOrientation(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Layout)instance).IndexBasedLayoutOrientation;
        }
        private object get_234_Thickness_Left(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Left;
        }
        private void set_234_Thickness_Left(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness that = (global::Microsoft.UI.Xaml.Thickness)instance;
            that.Left = (double)Value;
        }
        private object get_235_Thickness_Top(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Top;
        }
        private void set_235_Thickness_Top(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness that = (global::Microsoft.UI.Xaml.Thickness)instance;
            that.Top = (double)Value;
        }
        private object get_236_Thickness_Right(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Right;
        }
        private void set_236_Thickness_Right(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness that = (global::Microsoft.UI.Xaml.Thickness)instance;
            that.Right = (double)Value;
        }
        private object get_237_Thickness_Bottom(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Bottom;
        }
        private void set_237_Thickness_Bottom(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness that = (global::Microsoft.UI.Xaml.Thickness)instance;
            that.Bottom = (double)Value;
        }
        private object get_238_CornerRadius_TopLeft(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopLeft;
        }
        private void set_238_CornerRadius_TopLeft(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.TopLeft = (double)Value;
        }
        private object get_239_CornerRadius_TopRight(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopRight;
        }
        private void set_239_CornerRadius_TopRight(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.TopRight = (double)Value;
        }
        private object get_240_CornerRadius_BottomRight(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomRight;
        }
        private void set_240_CornerRadius_BottomRight(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.BottomRight = (double)Value;
        }
        private object get_241_CornerRadius_BottomLeft(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomLeft;
        }
        private void set_241_CornerRadius_BottomLeft(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.CornerRadius that = (global::Microsoft.UI.Xaml.CornerRadius)instance;
            that.BottomLeft = (double)Value;
        }
        private object get_242_Color_A(object instance)
        {
            return ((global::Windows.UI.Color)instance).A;
        }
        private void set_242_Color_A(object instance, object Value)
        {
            global::Windows.UI.Color that = (global::Windows.UI.Color)instance;
            that.A = (byte)Value;
        }
        private object get_243_Color_R(object instance)
        {
            return ((global::Windows.UI.Color)instance).R;
        }
        private void set_243_Color_R(object instance, object Value)
        {
            global::Windows.UI.Color that = (global::Windows.UI.Color)instance;
            that.R = (byte)Value;
        }
        private object get_244_Color_G(object instance)
        {
            return ((global::Windows.UI.Color)instance).G;
        }
        private void set_244_Color_G(object instance, object Value)
        {
            global::Windows.UI.Color that = (global::Windows.UI.Color)instance;
            that.G = (byte)Value;
        }
        private object get_245_Color_B(object instance)
        {
            return ((global::Windows.UI.Color)instance).B;
        }
        private void set_245_Color_B(object instance, object Value)
        {
            global::Windows.UI.Color that = (global::Windows.UI.Color)instance;
            that.B = (byte)Value;
        }
        private object get_246_TreeViewNode_Children(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children;
        }
        private object get_247_TreeViewNode_Content(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content;
        }
        private void set_247_TreeViewNode_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content = Value;
        }
        private object get_248_TreeViewNode_Depth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Depth;
        }
        private object get_249_TreeViewNode_HasChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasChildren;
        }
        private object get_250_TreeViewNode_HasUnrealizedChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren;
        }
        private void set_250_TreeViewNode_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (bool)Value;
        }
        private object get_251_TreeViewNode_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded;
        }
        private void set_251_TreeViewNode_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (bool)Value;
        }
        private object get_252_TreeViewNode_Parent(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Parent;
        }
}
}
