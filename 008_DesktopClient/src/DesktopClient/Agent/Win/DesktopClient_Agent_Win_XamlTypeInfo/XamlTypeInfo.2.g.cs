#pragma warning disable 1591

namespace DesktopClient.Agent.Win.DesktopClient_Agent_Win_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            XamlMember xamlMember = null;
            switch (longMemberName)
            {
                case  "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
                // Property: XamlControlsResources.UseCompactResources
                xamlMember = new XamlMember(this, "UseCompactResources", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_0_XamlControlsResources_UseCompactResources;
                xamlMember.Setter = set_0_XamlControlsResources_UseCompactResources;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter.TrueValue" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter");
                // Property: BoolToObjectConverter.TrueValue
                xamlMember = new XamlMember(this, "TrueValue", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_1_BoolToObjectConverter_TrueValue;
                xamlMember.Setter = set_1_BoolToObjectConverter_TrueValue;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter.FalseValue" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter");
                // Property: BoolToObjectConverter.FalseValue
                xamlMember = new XamlMember(this, "FalseValue", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_2_BoolToObjectConverter_FalseValue;
                xamlMember.Setter = set_2_BoolToObjectConverter_FalseValue;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.EmptyObjectToObjectConverter.NotEmptyValue" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.EmptyObjectToObjectConverter");
                // Property: EmptyObjectToObjectConverter.NotEmptyValue
                xamlMember = new XamlMember(this, "NotEmptyValue", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_3_EmptyObjectToObjectConverter_NotEmptyValue;
                xamlMember.Setter = set_3_EmptyObjectToObjectConverter_NotEmptyValue;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.EmptyObjectToObjectConverter.EmptyValue" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.EmptyObjectToObjectConverter");
                // Property: EmptyObjectToObjectConverter.EmptyValue
                xamlMember = new XamlMember(this, "EmptyValue", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_4_EmptyObjectToObjectConverter_EmptyValue;
                xamlMember.Setter = set_4_EmptyObjectToObjectConverter_EmptyValue;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter.FalseValue" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter");
                // Property: DoubleToObjectConverter.FalseValue
                xamlMember = new XamlMember(this, "FalseValue", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_5_DoubleToObjectConverter_FalseValue;
                xamlMember.Setter = set_5_DoubleToObjectConverter_FalseValue;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter.GreaterThan" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter");
                // Property: DoubleToObjectConverter.GreaterThan
                xamlMember = new XamlMember(this, "GreaterThan", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_6_DoubleToObjectConverter_GreaterThan;
                xamlMember.Setter = set_6_DoubleToObjectConverter_GreaterThan;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter.TrueValue" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter");
                // Property: DoubleToObjectConverter.TrueValue
                xamlMember = new XamlMember(this, "TrueValue", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_7_DoubleToObjectConverter_TrueValue;
                xamlMember.Setter = set_7_DoubleToObjectConverter_TrueValue;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter.NullValue" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter");
                // Property: DoubleToObjectConverter.NullValue
                xamlMember = new XamlMember(this, "NullValue", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_8_DoubleToObjectConverter_NullValue;
                xamlMember.Setter = set_8_DoubleToObjectConverter_NullValue;
                break;
                case  "CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter.LessThan" :
                _ = (XamlUserType)(object)GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter");
                // Property: DoubleToObjectConverter.LessThan
                xamlMember = new XamlMember(this, "LessThan", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_9_DoubleToObjectConverter_LessThan;
                xamlMember.Setter = set_9_DoubleToObjectConverter_LessThan;
                break;
                case  "DesktopClient.Agent.Win.Converters.IntToEnumConverter.Type" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.Converters.IntToEnumConverter");
                // Property: IntToEnumConverter.Type
                xamlMember = new XamlMember(this, "Type", "System.Type");
                xamlMember.Getter = get_10_IntToEnumConverter_Type;
                xamlMember.Setter = set_10_IntToEnumConverter_Type;
                break;
                case  "Microsoft.UI.Xaml.Thickness.Left" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                // Property: Thickness.Left
                xamlMember = new XamlMember(this, "Left", "Double");
                xamlMember.Getter = get_11_Thickness_Left;
                xamlMember.Setter = set_11_Thickness_Left;
                break;
                case  "Microsoft.UI.Xaml.Thickness.Top" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                // Property: Thickness.Top
                xamlMember = new XamlMember(this, "Top", "Double");
                xamlMember.Getter = get_12_Thickness_Top;
                xamlMember.Setter = set_12_Thickness_Top;
                break;
                case  "Microsoft.UI.Xaml.Thickness.Right" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                // Property: Thickness.Right
                xamlMember = new XamlMember(this, "Right", "Double");
                xamlMember.Getter = get_13_Thickness_Right;
                xamlMember.Setter = set_13_Thickness_Right;
                break;
                case  "Microsoft.UI.Xaml.Thickness.Bottom" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                // Property: Thickness.Bottom
                xamlMember = new XamlMember(this, "Bottom", "Double");
                xamlMember.Getter = get_14_Thickness_Bottom;
                xamlMember.Setter = set_14_Thickness_Bottom;
                break;
                case  "Microsoft.UI.Xaml.Controls.SplitButton.Command" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                // Property: SplitButton.Command
                xamlMember = new XamlMember(this, "Command", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_15_SplitButton_Command;
                xamlMember.Setter = set_15_SplitButton_Command;
                break;
                case  "Microsoft.UI.Xaml.Controls.SplitButton.CommandParameter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                // Property: SplitButton.CommandParameter
                xamlMember = new XamlMember(this, "CommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_16_SplitButton_CommandParameter;
                xamlMember.Setter = set_16_SplitButton_CommandParameter;
                break;
                case  "Microsoft.UI.Xaml.Controls.SplitButton.Flyout" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                // Property: SplitButton.Flyout
                xamlMember = new XamlMember(this, "Flyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_17_SplitButton_Flyout;
                xamlMember.Setter = set_17_SplitButton_Flyout;
                break;
                case  "Microsoft.UI.Xaml.Controls.AnimatedIcon.Source" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.AnimatedIcon");
                // Property: AnimatedIcon.Source
                xamlMember = new XamlMember(this, "Source", "Microsoft.UI.Xaml.Controls.IAnimatedVisualSource2");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_18_AnimatedIcon_Source;
                xamlMember.Setter = set_18_AnimatedIcon_Source;
                break;
                case  "Microsoft.UI.Xaml.Controls.AnimatedIcon.FallbackIconSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.AnimatedIcon");
                // Property: AnimatedIcon.FallbackIconSource
                xamlMember = new XamlMember(this, "FallbackIconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_19_AnimatedIcon_FallbackIconSource;
                xamlMember.Setter = set_19_AnimatedIcon_FallbackIconSource;
                break;
                case  "Microsoft.UI.Xaml.Controls.AnimatedIcon.MirroredWhenRightToLeft" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.AnimatedIcon");
                // Property: AnimatedIcon.MirroredWhenRightToLeft
                xamlMember = new XamlMember(this, "MirroredWhenRightToLeft", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_20_AnimatedIcon_MirroredWhenRightToLeft;
                xamlMember.Setter = set_20_AnimatedIcon_MirroredWhenRightToLeft;
                break;
                case  "Microsoft.UI.Xaml.Controls.AnimatedIcon.State" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.AnimatedIcon");
                // Property AttachableProperty: AnimatedIcon.State
                xamlMember = new XamlMember(this, "State", "String");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsDependencyProperty();
                xamlMember.SetIsAttachable();
                xamlMember.Getter = get_21_AnimatedIcon_State;
                xamlMember.Setter = set_21_AnimatedIcon_State;
                break;
                case  "Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedChevronDownSmallVisualSource.Markers" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedChevronDownSmallVisualSource");
                // Property: AnimatedChevronDownSmallVisualSource.Markers
                xamlMember = new XamlMember(this, "Markers", "System.Collections.Generic.IReadOnlyDictionary`2<String, Double>");
                xamlMember.Getter = get_22_AnimatedChevronDownSmallVisualSource_Markers;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedAcceptVisualSource.Markers" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedAcceptVisualSource");
                // Property: AnimatedAcceptVisualSource.Markers
                xamlMember = new XamlMember(this, "Markers", "System.Collections.Generic.IReadOnlyDictionary`2<String, Double>");
                xamlMember.Getter = get_23_AnimatedAcceptVisualSource_Markers;
                xamlMember.SetIsReadOnly();
                break;
                case  "Windows.UI.Color.A" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Windows.UI.Color");
                // Property: Color.A
                xamlMember = new XamlMember(this, "A", "Byte");
                xamlMember.Getter = get_24_Color_A;
                xamlMember.Setter = set_24_Color_A;
                break;
                case  "Windows.UI.Color.R" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Windows.UI.Color");
                // Property: Color.R
                xamlMember = new XamlMember(this, "R", "Byte");
                xamlMember.Getter = get_25_Color_R;
                xamlMember.Setter = set_25_Color_R;
                break;
                case  "Windows.UI.Color.G" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Windows.UI.Color");
                // Property: Color.G
                xamlMember = new XamlMember(this, "G", "Byte");
                xamlMember.Getter = get_26_Color_G;
                xamlMember.Setter = set_26_Color_G;
                break;
                case  "Windows.UI.Color.B" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Windows.UI.Color");
                // Property: Color.B
                xamlMember = new XamlMember(this, "B", "Byte");
                xamlMember.Getter = get_27_Color_B;
                xamlMember.Setter = set_27_Color_B;
                break;
                case  "DesktopClient.Agent.Win.Controls.CopyButton.TextCopyToClipboard" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.Controls.CopyButton");
                // Property: CopyButton.TextCopyToClipboard
                xamlMember = new XamlMember(this, "TextCopyToClipboard", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_28_CopyButton_TextCopyToClipboard;
                xamlMember.Setter = set_28_CopyButton_TextCopyToClipboard;
                break;
                case  "H.NotifyIcon.TaskbarIcon.ContextMenuMode" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.ContextMenuMode
                xamlMember = new XamlMember(this, "ContextMenuMode", "H.NotifyIcon.ContextMenuMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_29_TaskbarIcon_ContextMenuMode;
                xamlMember.Setter = set_29_TaskbarIcon_ContextMenuMode;
                break;
                case  "H.NotifyIcon.TaskbarIcon.NoLeftClickDelay" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.NoLeftClickDelay
                xamlMember = new XamlMember(this, "NoLeftClickDelay", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_30_TaskbarIcon_NoLeftClickDelay;
                xamlMember.Setter = set_30_TaskbarIcon_NoLeftClickDelay;
                break;
                case  "H.NotifyIcon.TaskbarIcon.TrayIcon" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.TrayIcon
                xamlMember = new XamlMember(this, "TrayIcon", "H.NotifyIcon.Core.TrayIcon");
                xamlMember.Getter = get_31_TaskbarIcon_TrayIcon;
                xamlMember.SetIsReadOnly();
                break;
                case  "H.NotifyIcon.TaskbarIcon.IsCreated" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.IsCreated
                xamlMember = new XamlMember(this, "IsCreated", "Boolean");
                xamlMember.Getter = get_32_TaskbarIcon_IsCreated;
                xamlMember.SetIsReadOnly();
                break;
                case  "H.NotifyIcon.TaskbarIcon.IsDisposed" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.IsDisposed
                xamlMember = new XamlMember(this, "IsDisposed", "Boolean");
                xamlMember.Getter = get_33_TaskbarIcon_IsDisposed;
                xamlMember.SetIsReadOnly();
                break;
                case  "H.NotifyIcon.TaskbarIcon.SupportsCustomToolTips" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.SupportsCustomToolTips
                xamlMember = new XamlMember(this, "SupportsCustomToolTips", "Boolean");
                xamlMember.Getter = get_34_TaskbarIcon_SupportsCustomToolTips;
                xamlMember.SetIsReadOnly();
                break;
                case  "H.NotifyIcon.TaskbarIcon.DoubleClickCommand" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.DoubleClickCommand
                xamlMember = new XamlMember(this, "DoubleClickCommand", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_35_TaskbarIcon_DoubleClickCommand;
                xamlMember.Setter = set_35_TaskbarIcon_DoubleClickCommand;
                break;
                case  "H.NotifyIcon.TaskbarIcon.DoubleClickCommandParameter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.DoubleClickCommandParameter
                xamlMember = new XamlMember(this, "DoubleClickCommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_36_TaskbarIcon_DoubleClickCommandParameter;
                xamlMember.Setter = set_36_TaskbarIcon_DoubleClickCommandParameter;
                break;
                case  "H.NotifyIcon.TaskbarIcon.LeftClickCommand" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.LeftClickCommand
                xamlMember = new XamlMember(this, "LeftClickCommand", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_37_TaskbarIcon_LeftClickCommand;
                xamlMember.Setter = set_37_TaskbarIcon_LeftClickCommand;
                break;
                case  "H.NotifyIcon.TaskbarIcon.LeftClickCommandParameter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.LeftClickCommandParameter
                xamlMember = new XamlMember(this, "LeftClickCommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_38_TaskbarIcon_LeftClickCommandParameter;
                xamlMember.Setter = set_38_TaskbarIcon_LeftClickCommandParameter;
                break;
                case  "H.NotifyIcon.TaskbarIcon.RightClickCommand" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.RightClickCommand
                xamlMember = new XamlMember(this, "RightClickCommand", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_39_TaskbarIcon_RightClickCommand;
                xamlMember.Setter = set_39_TaskbarIcon_RightClickCommand;
                break;
                case  "H.NotifyIcon.TaskbarIcon.RightClickCommandParameter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.RightClickCommandParameter
                xamlMember = new XamlMember(this, "RightClickCommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_40_TaskbarIcon_RightClickCommandParameter;
                xamlMember.Setter = set_40_TaskbarIcon_RightClickCommandParameter;
                break;
                case  "H.NotifyIcon.TaskbarIcon.MiddleClickCommand" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.MiddleClickCommand
                xamlMember = new XamlMember(this, "MiddleClickCommand", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_41_TaskbarIcon_MiddleClickCommand;
                xamlMember.Setter = set_41_TaskbarIcon_MiddleClickCommand;
                break;
                case  "H.NotifyIcon.TaskbarIcon.MiddleClickCommandParameter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.MiddleClickCommandParameter
                xamlMember = new XamlMember(this, "MiddleClickCommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_42_TaskbarIcon_MiddleClickCommandParameter;
                xamlMember.Setter = set_42_TaskbarIcon_MiddleClickCommandParameter;
                break;
                case  "H.NotifyIcon.TaskbarIcon.MenuActivation" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.MenuActivation
                xamlMember = new XamlMember(this, "MenuActivation", "H.NotifyIcon.Core.PopupActivationMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_43_TaskbarIcon_MenuActivation;
                xamlMember.Setter = set_43_TaskbarIcon_MenuActivation;
                break;
                case  "H.NotifyIcon.TaskbarIcon.IconSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.IconSource
                xamlMember = new XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Media.ImageSource");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_44_TaskbarIcon_IconSource;
                xamlMember.Setter = set_44_TaskbarIcon_IconSource;
                break;
                case  "H.NotifyIcon.TaskbarIcon.PopupActivation" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.PopupActivation
                xamlMember = new XamlMember(this, "PopupActivation", "H.NotifyIcon.Core.PopupActivationMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_45_TaskbarIcon_PopupActivation;
                xamlMember.Setter = set_45_TaskbarIcon_PopupActivation;
                break;
                case  "H.NotifyIcon.TaskbarIcon.TrayPopup" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.TrayPopup
                xamlMember = new XamlMember(this, "TrayPopup", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_46_TaskbarIcon_TrayPopup;
                xamlMember.Setter = set_46_TaskbarIcon_TrayPopup;
                break;
                case  "H.NotifyIcon.TaskbarIcon.TrayPopupResolved" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.TrayPopupResolved
                xamlMember = new XamlMember(this, "TrayPopupResolved", "Microsoft.UI.Xaml.Controls.Primitives.Popup");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_47_TaskbarIcon_TrayPopupResolved;
                xamlMember.SetIsReadOnly();
                break;
                case  "H.NotifyIcon.TaskbarIcon.PopupPlacement" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.PopupPlacement
                xamlMember = new XamlMember(this, "PopupPlacement", "Microsoft.UI.Xaml.Controls.Primitives.PlacementMode");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_48_TaskbarIcon_PopupPlacement;
                xamlMember.Setter = set_48_TaskbarIcon_PopupPlacement;
                break;
                case  "H.NotifyIcon.TaskbarIcon.PopupOffset" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.PopupOffset
                xamlMember = new XamlMember(this, "PopupOffset", "Microsoft.UI.Xaml.Thickness");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_49_TaskbarIcon_PopupOffset;
                xamlMember.Setter = set_49_TaskbarIcon_PopupOffset;
                break;
                case  "H.NotifyIcon.TaskbarIcon.Id" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.Id
                xamlMember = new XamlMember(this, "Id", "Guid");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_50_TaskbarIcon_Id;
                xamlMember.Setter = set_50_TaskbarIcon_Id;
                break;
                case  "H.NotifyIcon.TaskbarIcon.CustomName" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.CustomName
                xamlMember = new XamlMember(this, "CustomName", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_51_TaskbarIcon_CustomName;
                xamlMember.Setter = set_51_TaskbarIcon_CustomName;
                break;
                case  "H.NotifyIcon.TaskbarIcon.Icon" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.Icon
                xamlMember = new XamlMember(this, "Icon", "System.Drawing.Icon");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_52_TaskbarIcon_Icon;
                xamlMember.Setter = set_52_TaskbarIcon_Icon;
                break;
                case  "H.NotifyIcon.TaskbarIcon.ToolTipText" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.ToolTipText
                xamlMember = new XamlMember(this, "ToolTipText", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_53_TaskbarIcon_ToolTipText;
                xamlMember.Setter = set_53_TaskbarIcon_ToolTipText;
                break;
                case  "H.NotifyIcon.TaskbarIcon.TrayToolTip" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.TrayToolTip
                xamlMember = new XamlMember(this, "TrayToolTip", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_54_TaskbarIcon_TrayToolTip;
                xamlMember.Setter = set_54_TaskbarIcon_TrayToolTip;
                break;
                case  "H.NotifyIcon.TaskbarIcon.TrayToolTipResolved" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property: TaskbarIcon.TrayToolTipResolved
                xamlMember = new XamlMember(this, "TrayToolTipResolved", "Microsoft.UI.Xaml.Controls.ToolTip");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_55_TaskbarIcon_TrayToolTipResolved;
                xamlMember.SetIsReadOnly();
                break;
                case  "H.NotifyIcon.TaskbarIcon.ParentTaskbarIcon" :
                _ = (XamlUserType)(object)GetXamlTypeByName("H.NotifyIcon.TaskbarIcon");
                // Property AttachableProperty: TaskbarIcon.ParentTaskbarIcon
                xamlMember = new XamlMember(this, "ParentTaskbarIcon", "H.NotifyIcon.TaskbarIcon");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsDependencyProperty();
                xamlMember.SetIsAttachable();
                xamlMember.Getter = get_56_TaskbarIcon_ParentTaskbarIcon;
                xamlMember.Setter = set_56_TaskbarIcon_ParentTaskbarIcon;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.BaseWindow.HWnd" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow");
                // Property: BaseWindow.HWnd
                xamlMember = new XamlMember(this, "HWnd", "Windows.Win32.Foundation.HWND");
                xamlMember.Getter = get_57_BaseWindow_HWnd;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.BaseWindow.WindowId" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow");
                // Property: BaseWindow.WindowId
                xamlMember = new XamlMember(this, "WindowId", "Microsoft.UI.WindowId");
                xamlMember.Getter = get_58_BaseWindow_WindowId;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.BaseWindow.ContentAsFrameworkElement" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow");
                // Property: BaseWindow.ContentAsFrameworkElement
                xamlMember = new XamlMember(this, "ContentAsFrameworkElement", "Microsoft.UI.Xaml.FrameworkElement");
                xamlMember.Getter = get_59_BaseWindow_ContentAsFrameworkElement;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.AboutWindow.Model" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.AboutWindow");
                // Property: AboutWindow.Model
                xamlMember = new XamlMember(this, "Model", "DesktopClient.Agent.Library.ViewModels.AboutViewModel");
                xamlMember.Getter = get_60_AboutWindow_Model;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler.DisableWholeWindow" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler");
                // Property: ControlDisabler.DisableWholeWindow
                xamlMember = new XamlMember(this, "DisableWholeWindow", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_61_ControlDisabler_DisableWholeWindow;
                xamlMember.Setter = set_61_ControlDisabler_DisableWholeWindow;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler.IsDisabled" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler");
                // Property: ControlDisabler.IsDisabled
                xamlMember = new XamlMember(this, "IsDisabled", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_62_ControlDisabler_IsDisabled;
                xamlMember.Setter = set_62_ControlDisabler_IsDisabled;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler.IsDisabledInternal" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler");
                // Property: ControlDisabler.IsDisabledInternal
                xamlMember = new XamlMember(this, "IsDisabledInternal", "Boolean");
                xamlMember.Getter = get_63_ControlDisabler_IsDisabledInternal;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler.DisabledAtLeastFor" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler");
                // Property: ControlDisabler.DisabledAtLeastFor
                xamlMember = new XamlMember(this, "DisabledAtLeastFor", "TimeSpan");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_64_ControlDisabler_DisabledAtLeastFor;
                xamlMember.Setter = set_64_ControlDisabler_DisabledAtLeastFor;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler.InnerContent" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ControlDisabler");
                // Property: ControlDisabler.InnerContent
                xamlMember = new XamlMember(this, "InnerContent", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_65_ControlDisabler_InnerContent;
                xamlMember.Setter = set_65_ControlDisabler_InnerContent;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter.IsLoading" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter");
                // Property: TwoSidePanelWithFooter.IsLoading
                xamlMember = new XamlMember(this, "IsLoading", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_66_TwoSidePanelWithFooter_IsLoading;
                xamlMember.Setter = set_66_TwoSidePanelWithFooter_IsLoading;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter.LeftPanelContent" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter");
                // Property: TwoSidePanelWithFooter.LeftPanelContent
                xamlMember = new XamlMember(this, "LeftPanelContent", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_67_TwoSidePanelWithFooter_LeftPanelContent;
                xamlMember.Setter = set_67_TwoSidePanelWithFooter_LeftPanelContent;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter.LoadingContent" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter");
                // Property: TwoSidePanelWithFooter.LoadingContent
                xamlMember = new XamlMember(this, "LoadingContent", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_68_TwoSidePanelWithFooter_LoadingContent;
                xamlMember.Setter = set_68_TwoSidePanelWithFooter_LoadingContent;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter.RightPanelContent" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter");
                // Property: TwoSidePanelWithFooter.RightPanelContent
                xamlMember = new XamlMember(this, "RightPanelContent", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_69_TwoSidePanelWithFooter_RightPanelContent;
                xamlMember.Setter = set_69_TwoSidePanelWithFooter_RightPanelContent;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter.FooterContent" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter");
                // Property: TwoSidePanelWithFooter.FooterContent
                xamlMember = new XamlMember(this, "FooterContent", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_70_TwoSidePanelWithFooter_FooterContent;
                xamlMember.Setter = set_70_TwoSidePanelWithFooter_FooterContent;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter.LeftPanelWidth" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter");
                // Property: TwoSidePanelWithFooter.LeftPanelWidth
                xamlMember = new XamlMember(this, "LeftPanelWidth", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_71_TwoSidePanelWithFooter_LeftPanelWidth;
                xamlMember.Setter = set_71_TwoSidePanelWithFooter_LeftPanelWidth;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter.RightPanelWidth" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.TwoSidePanelWithFooter");
                // Property: TwoSidePanelWithFooter.RightPanelWidth
                xamlMember = new XamlMember(this, "RightPanelWidth", "String");
                xamlMember.Getter = get_72_TwoSidePanelWithFooter_RightPanelWidth;
                xamlMember.Setter = set_72_TwoSidePanelWithFooter_RightPanelWidth;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended.Title" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended");
                // Property: ListViewExtended.Title
                xamlMember = new XamlMember(this, "Title", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_73_ListViewExtended_Title;
                xamlMember.Setter = set_73_ListViewExtended_Title;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended.ExpandableListItem" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended");
                // Property: ListViewExtended.ExpandableListItem
                xamlMember = new XamlMember(this, "ExpandableListItem", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_74_ListViewExtended_ExpandableListItem;
                xamlMember.Setter = set_74_ListViewExtended_ExpandableListItem;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended.ItemsSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended");
                // Property: ListViewExtended.ItemsSource
                xamlMember = new XamlMember(this, "ItemsSource", "DesktopClient.Agent.Library.Collections.UiRangeObservableCollection`1<DesktopClient.Agent.Library.ViewModels.IListItemView>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_75_ListViewExtended_ItemsSource;
                xamlMember.Setter = set_75_ListViewExtended_ItemsSource;
                break;
                case  "DesktopClient.Agent.Library.ViewModels.IListItemView.Name" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.IListItemView");
                // Property: IListItemView.Name
                xamlMember = new XamlMember(this, "Name", "String");
                xamlMember.Getter = get_76_IListItemView_Name;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Library.ViewModels.IListItemView.Details" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.IListItemView");
                // Property: IListItemView.Details
                xamlMember = new XamlMember(this, "Details", "String");
                xamlMember.Getter = get_77_IListItemView_Details;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Library.ViewModels.IListItemView.Selected" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.IListItemView");
                // Property: IListItemView.Selected
                xamlMember = new XamlMember(this, "Selected", "Boolean");
                xamlMember.Getter = get_78_IListItemView_Selected;
                xamlMember.Setter = set_78_IListItemView_Selected;
                break;
                case  "DesktopClient.Agent.Library.ViewModels.IListItemView.Item" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.IListItemView");
                // Property: IListItemView.Item
                xamlMember = new XamlMember(this, "Item", "DesktopClient.Agent.Library.ViewModels.IListItemView");
                xamlMember.Getter = get_79_IListItemView_Item;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended.SelectAllVisibility" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended");
                // Property: ListViewExtended.SelectAllVisibility
                xamlMember = new XamlMember(this, "SelectAllVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_80_ListViewExtended_SelectAllVisibility;
                xamlMember.Setter = set_80_ListViewExtended_SelectAllVisibility;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended.ItemTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended");
                // Property: ListViewExtended.ItemTemplate
                xamlMember = new XamlMember(this, "ItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_81_ListViewExtended_ItemTemplate;
                xamlMember.Setter = set_81_ListViewExtended_ItemTemplate;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended.SelectAllChecked" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.ListViewExtended");
                // Property: ListViewExtended.SelectAllChecked
                xamlMember = new XamlMember(this, "SelectAllChecked", "Boolean");
                xamlMember.Getter = get_82_ListViewExtended_SelectAllChecked;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons.DeleteButtonVisibility" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons");
                // Property: FooterWithButtons.DeleteButtonVisibility
                xamlMember = new XamlMember(this, "DeleteButtonVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_83_FooterWithButtons_DeleteButtonVisibility;
                xamlMember.Setter = set_83_FooterWithButtons_DeleteButtonVisibility;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons.IsConfirmButtonEnabled" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons");
                // Property: FooterWithButtons.IsConfirmButtonEnabled
                xamlMember = new XamlMember(this, "IsConfirmButtonEnabled", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_84_FooterWithButtons_IsConfirmButtonEnabled;
                xamlMember.Setter = set_84_FooterWithButtons_IsConfirmButtonEnabled;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons.LoggedUser" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons");
                // Property: FooterWithButtons.LoggedUser
                xamlMember = new XamlMember(this, "LoggedUser", "DesktopClient.Agent.Library.ViewModels.UserViewModel");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_85_FooterWithButtons_LoggedUser;
                xamlMember.Setter = set_85_FooterWithButtons_LoggedUser;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons.ConfirmButtonContent" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons");
                // Property: FooterWithButtons.ConfirmButtonContent
                xamlMember = new XamlMember(this, "ConfirmButtonContent", "Microsoft.UI.Xaml.UIElement");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_86_FooterWithButtons_ConfirmButtonContent;
                xamlMember.Setter = set_86_FooterWithButtons_ConfirmButtonContent;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons.IsDeleteButtonEnabled" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.FooterWithButtons");
                // Property: FooterWithButtons.IsDeleteButtonEnabled
                xamlMember = new XamlMember(this, "IsDeleteButtonEnabled", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_87_FooterWithButtons_IsDeleteButtonEnabled;
                xamlMember.Setter = set_87_FooterWithButtons_IsDeleteButtonEnabled;
                break;
                case  "Microsoft.Xaml.Interactivity.Interaction.Behaviors" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactivity.Interaction");
                // Property AttachableProperty: Interaction.Behaviors
                xamlMember = new XamlMember(this, "Behaviors", "Microsoft.Xaml.Interactivity.BehaviorCollection");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                xamlMember.Getter = get_88_Interaction_Behaviors;
                xamlMember.Setter = set_88_Interaction_Behaviors;
                break;
                case  "Microsoft.Xaml.Interactivity.Trigger.Actions" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactivity.Trigger");
                // Property: Trigger.Actions
                xamlMember = new XamlMember(this, "Actions", "Microsoft.Xaml.Interactivity.ActionCollection");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_89_Trigger_Actions;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.Xaml.Interactions.Core.EventTriggerBehavior.EventName" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.EventTriggerBehavior");
                // Property: EventTriggerBehavior.EventName
                xamlMember = new XamlMember(this, "EventName", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_90_EventTriggerBehavior_EventName;
                xamlMember.Setter = set_90_EventTriggerBehavior_EventName;
                break;
                case  "Microsoft.Xaml.Interactions.Core.EventTriggerBehavior.SourceObject" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.EventTriggerBehavior");
                // Property: EventTriggerBehavior.SourceObject
                xamlMember = new XamlMember(this, "SourceObject", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_91_EventTriggerBehavior_SourceObject;
                xamlMember.Setter = set_91_EventTriggerBehavior_SourceObject;
                break;
                case  "Microsoft.Xaml.Interactivity.Behavior.AssociatedObject" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactivity.Behavior");
                // Property: Behavior.AssociatedObject
                xamlMember = new XamlMember(this, "AssociatedObject", "Microsoft.UI.Xaml.DependencyObject");
                xamlMember.Getter = get_92_Behavior_AssociatedObject;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.Xaml.Interactions.Core.InvokeCommandAction.Command" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.InvokeCommandAction");
                // Property: InvokeCommandAction.Command
                xamlMember = new XamlMember(this, "Command", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_93_InvokeCommandAction_Command;
                xamlMember.Setter = set_93_InvokeCommandAction_Command;
                break;
                case  "Microsoft.Xaml.Interactions.Core.InvokeCommandAction.CommandParameter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.InvokeCommandAction");
                // Property: InvokeCommandAction.CommandParameter
                xamlMember = new XamlMember(this, "CommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_94_InvokeCommandAction_CommandParameter;
                xamlMember.Setter = set_94_InvokeCommandAction_CommandParameter;
                break;
                case  "Microsoft.Xaml.Interactions.Core.InvokeCommandAction.InputConverter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.InvokeCommandAction");
                // Property: InvokeCommandAction.InputConverter
                xamlMember = new XamlMember(this, "InputConverter", "Microsoft.UI.Xaml.Data.IValueConverter");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_95_InvokeCommandAction_InputConverter;
                xamlMember.Setter = set_95_InvokeCommandAction_InputConverter;
                break;
                case  "Microsoft.Xaml.Interactions.Core.InvokeCommandAction.InputConverterParameter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.InvokeCommandAction");
                // Property: InvokeCommandAction.InputConverterParameter
                xamlMember = new XamlMember(this, "InputConverterParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_96_InvokeCommandAction_InputConverterParameter;
                xamlMember.Setter = set_96_InvokeCommandAction_InputConverterParameter;
                break;
                case  "Microsoft.Xaml.Interactions.Core.InvokeCommandAction.InputConverterLanguage" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.InvokeCommandAction");
                // Property: InvokeCommandAction.InputConverterLanguage
                xamlMember = new XamlMember(this, "InputConverterLanguage", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_97_InvokeCommandAction_InputConverterLanguage;
                xamlMember.Setter = set_97_InvokeCommandAction_InputConverterLanguage;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.CapturesDriversWindow.Model" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.CapturesDriversWindow");
                // Property: CapturesDriversWindow.Model
                xamlMember = new XamlMember(this, "Model", "DesktopClient.Agent.Library.ViewModels.CaptureDriversViewModel");
                xamlMember.Getter = get_98_CapturesDriversWindow_Model;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.ContentDialogPage.TextContent" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.ContentDialogPage");
                // Property: ContentDialogPage.TextContent
                xamlMember = new XamlMember(this, "TextContent", "String");
                xamlMember.Getter = get_99_ContentDialogPage_TextContent;
                xamlMember.Setter = set_99_ContentDialogPage_TextContent;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.ContentDialogPage.DialogTypeIcon" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.ContentDialogPage");
                // Property: ContentDialogPage.DialogTypeIcon
                xamlMember = new XamlMember(this, "DialogTypeIcon", "DesktopClient.Agent.Win.UiWindows.DialogType");
                xamlMember.Getter = get_100_ContentDialogPage_DialogTypeIcon;
                xamlMember.Setter = set_100_ContentDialogPage_DialogTypeIcon;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.ContentDialogPage.DialogTypeIconColor" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.ContentDialogPage");
                // Property: ContentDialogPage.DialogTypeIconColor
                xamlMember = new XamlMember(this, "DialogTypeIconColor", "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.Getter = get_101_ContentDialogPage_DialogTypeIconColor;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.Content" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.Content
                xamlMember = new XamlMember(this, "Content", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_102_InfoBar_Content;
                xamlMember.Setter = set_102_InfoBar_Content;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.IsClosable" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.IsClosable
                xamlMember = new XamlMember(this, "IsClosable", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_103_InfoBar_IsClosable;
                xamlMember.Setter = set_103_InfoBar_IsClosable;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.IsOpen" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.IsOpen
                xamlMember = new XamlMember(this, "IsOpen", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_104_InfoBar_IsOpen;
                xamlMember.Setter = set_104_InfoBar_IsOpen;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.Message" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.Message
                xamlMember = new XamlMember(this, "Message", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_105_InfoBar_Message;
                xamlMember.Setter = set_105_InfoBar_Message;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.Severity" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.Severity
                xamlMember = new XamlMember(this, "Severity", "Microsoft.UI.Xaml.Controls.InfoBarSeverity");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_106_InfoBar_Severity;
                xamlMember.Setter = set_106_InfoBar_Severity;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.ActionButton" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.ActionButton
                xamlMember = new XamlMember(this, "ActionButton", "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_107_InfoBar_ActionButton;
                xamlMember.Setter = set_107_InfoBar_ActionButton;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommand" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.CloseButtonCommand
                xamlMember = new XamlMember(this, "CloseButtonCommand", "System.Windows.Input.ICommand");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_108_InfoBar_CloseButtonCommand;
                xamlMember.Setter = set_108_InfoBar_CloseButtonCommand;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommandParameter" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.CloseButtonCommandParameter
                xamlMember = new XamlMember(this, "CloseButtonCommandParameter", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_109_InfoBar_CloseButtonCommandParameter;
                xamlMember.Setter = set_109_InfoBar_CloseButtonCommandParameter;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonStyle" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.CloseButtonStyle
                xamlMember = new XamlMember(this, "CloseButtonStyle", "Microsoft.UI.Xaml.Style");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_110_InfoBar_CloseButtonStyle;
                xamlMember.Setter = set_110_InfoBar_CloseButtonStyle;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.ContentTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.ContentTemplate
                xamlMember = new XamlMember(this, "ContentTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_111_InfoBar_ContentTemplate;
                xamlMember.Setter = set_111_InfoBar_ContentTemplate;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.IconSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.IconSource
                xamlMember = new XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_112_InfoBar_IconSource;
                xamlMember.Setter = set_112_InfoBar_IconSource;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.IsIconVisible" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.IsIconVisible
                xamlMember = new XamlMember(this, "IsIconVisible", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_113_InfoBar_IsIconVisible;
                xamlMember.Setter = set_113_InfoBar_IsIconVisible;
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.TemplateSettings" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.TemplateSettings
                xamlMember = new XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_114_InfoBar_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.InfoBar.Title" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                // Property: InfoBar.Title
                xamlMember = new XamlMember(this, "Title", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_115_InfoBar_Title;
                xamlMember.Setter = set_115_InfoBar_Title;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.JobInfoPanel.Job" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.JobInfoPanel");
                // Property: JobInfoPanel.Job
                xamlMember = new XamlMember(this, "Job", "DesktopClient.Agent.Library.ViewModels.JobViewModel");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_116_JobInfoPanel_Job;
                xamlMember.Setter = set_116_JobInfoPanel_Job;
                break;
                case  "Microsoft.UI.Xaml.Controls.ImageIcon.Source" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ImageIcon");
                // Property: ImageIcon.Source
                xamlMember = new XamlMember(this, "Source", "Microsoft.UI.Xaml.Media.ImageSource");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_117_ImageIcon_Source;
                xamlMember.Setter = set_117_ImageIcon_Source;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.TagControl.Text" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.TagControl");
                // Property: TagControl.Text
                xamlMember = new XamlMember(this, "Text", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_118_TagControl_Text;
                xamlMember.Setter = set_118_TagControl_Text;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.FallbackWindow.Model" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.FallbackWindow");
                // Property: FallbackWindow.Model
                xamlMember = new XamlMember(this, "Model", "DesktopClient.Agent.Library.ViewModels.FallbackViewModel");
                xamlMember.Getter = get_119_FallbackWindow_Model;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.FallbackWindow.Result" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.FallbackWindow");
                // Property: FallbackWindow.Result
                xamlMember = new XamlMember(this, "Result", "DesktopClient.Shared.Models.Services.LocalJob.GetFallbackPrinterResponse");
                xamlMember.Getter = get_120_FallbackWindow_Result;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.JobDetails.Job" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.JobDetails");
                // Property: JobDetails.Job
                xamlMember = new XamlMember(this, "Job", "DesktopClient.Agent.Library.ViewModels.JobViewModel");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_121_JobDetails_Job;
                xamlMember.Setter = set_121_JobDetails_Job;
                break;
                case  "Microsoft.UI.Xaml.Controls.RadioButtons.Items" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                // Property: RadioButtons.Items
                xamlMember = new XamlMember(this, "Items", "System.Collections.Generic.IList`1<Object>");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_122_RadioButtons_Items;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.RadioButtons.MaxColumns" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                // Property: RadioButtons.MaxColumns
                xamlMember = new XamlMember(this, "MaxColumns", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_123_RadioButtons_MaxColumns;
                xamlMember.Setter = set_123_RadioButtons_MaxColumns;
                break;
                case  "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedIndex" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                // Property: RadioButtons.SelectedIndex
                xamlMember = new XamlMember(this, "SelectedIndex", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_124_RadioButtons_SelectedIndex;
                xamlMember.Setter = set_124_RadioButtons_SelectedIndex;
                break;
                case  "Microsoft.UI.Xaml.Controls.RadioButtons.Header" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                // Property: RadioButtons.Header
                xamlMember = new XamlMember(this, "Header", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_125_RadioButtons_Header;
                xamlMember.Setter = set_125_RadioButtons_Header;
                break;
                case  "Microsoft.UI.Xaml.Controls.RadioButtons.HeaderTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                // Property: RadioButtons.HeaderTemplate
                xamlMember = new XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_126_RadioButtons_HeaderTemplate;
                xamlMember.Setter = set_126_RadioButtons_HeaderTemplate;
                break;
                case  "Microsoft.UI.Xaml.Controls.RadioButtons.ItemTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                // Property: RadioButtons.ItemTemplate
                xamlMember = new XamlMember(this, "ItemTemplate", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_127_RadioButtons_ItemTemplate;
                xamlMember.Setter = set_127_RadioButtons_ItemTemplate;
                break;
                case  "Microsoft.UI.Xaml.Controls.RadioButtons.ItemsSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                // Property: RadioButtons.ItemsSource
                xamlMember = new XamlMember(this, "ItemsSource", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_128_RadioButtons_ItemsSource;
                xamlMember.Setter = set_128_RadioButtons_ItemsSource;
                break;
                case  "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedItem" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                // Property: RadioButtons.SelectedItem
                xamlMember = new XamlMember(this, "SelectedItem", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_129_RadioButtons_SelectedItem;
                xamlMember.Setter = set_129_RadioButtons_SelectedItem;
                break;
                case  "Microsoft.Xaml.Interactions.Core.ChangePropertyAction.PropertyName" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.ChangePropertyAction");
                // Property: ChangePropertyAction.PropertyName
                xamlMember = new XamlMember(this, "PropertyName", "Microsoft.UI.Xaml.PropertyPath");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_130_ChangePropertyAction_PropertyName;
                xamlMember.Setter = set_130_ChangePropertyAction_PropertyName;
                break;
                case  "Microsoft.Xaml.Interactions.Core.ChangePropertyAction.TargetObject" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.ChangePropertyAction");
                // Property: ChangePropertyAction.TargetObject
                xamlMember = new XamlMember(this, "TargetObject", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_131_ChangePropertyAction_TargetObject;
                xamlMember.Setter = set_131_ChangePropertyAction_TargetObject;
                break;
                case  "Microsoft.Xaml.Interactions.Core.ChangePropertyAction.Value" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.Xaml.Interactions.Core.ChangePropertyAction");
                // Property: ChangePropertyAction.Value
                xamlMember = new XamlMember(this, "Value", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_132_ChangePropertyAction_Value;
                xamlMember.Setter = set_132_ChangePropertyAction_Value;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.JobInteractionWindow.Model" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.JobInteractionWindow");
                // Property: JobInteractionWindow.Model
                xamlMember = new XamlMember(this, "Model", "DesktopClient.Agent.Library.ViewModels.JobInteractionViewModel");
                xamlMember.Getter = get_133_JobInteractionWindow_Model;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.LoginWindow.Model" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.LoginWindow");
                // Property: LoginWindow.Model
                xamlMember = new XamlMember(this, "Model", "DesktopClient.Agent.Library.ViewModels.LoginViewModel");
                xamlMember.Getter = get_134_LoginWindow_Model;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow._iconImageSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow._iconImageSource
                xamlMember = new XamlMember(this, "_iconImageSource", "Microsoft.UI.Xaml.Media.ImageSource");
                xamlMember.Getter = get_135_NotificationWindow__iconImageSource;
                xamlMember.Setter = set_135_NotificationWindow__iconImageSource;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow.IconImageSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow.IconImageSource
                xamlMember = new XamlMember(this, "IconImageSource", "Microsoft.UI.Xaml.Media.ImageSource");
                xamlMember.Getter = get_136_NotificationWindow_IconImageSource;
                xamlMember.Setter = set_136_NotificationWindow_IconImageSource;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow.AppTitle" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow.AppTitle
                xamlMember = new XamlMember(this, "AppTitle", "String");
                xamlMember.Getter = get_137_NotificationWindow_AppTitle;
                xamlMember.Setter = set_137_NotificationWindow_AppTitle;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow.TextTitle" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow.TextTitle
                xamlMember = new XamlMember(this, "TextTitle", "String");
                xamlMember.Getter = get_138_NotificationWindow_TextTitle;
                xamlMember.Setter = set_138_NotificationWindow_TextTitle;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow.TextMessage" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow.TextMessage
                xamlMember = new XamlMember(this, "TextMessage", "String");
                xamlMember.Getter = get_139_NotificationWindow_TextMessage;
                xamlMember.Setter = set_139_NotificationWindow_TextMessage;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow.YesBtnText" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow.YesBtnText
                xamlMember = new XamlMember(this, "YesBtnText", "String");
                xamlMember.Getter = get_140_NotificationWindow_YesBtnText;
                xamlMember.Setter = set_140_NotificationWindow_YesBtnText;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow.CancelBtnText" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow.CancelBtnText
                xamlMember = new XamlMember(this, "CancelBtnText", "String");
                xamlMember.Getter = get_141_NotificationWindow_CancelBtnText;
                xamlMember.Setter = set_141_NotificationWindow_CancelBtnText;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow.UserInteraction" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow.UserInteraction
                xamlMember = new XamlMember(this, "UserInteraction", "Boolean");
                xamlMember.Getter = get_142_NotificationWindow_UserInteraction;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.NotificationWindow.Result" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.NotificationWindow");
                // Property: NotificationWindow.Result
                xamlMember = new XamlMember(this, "Result", "Boolean");
                xamlMember.Getter = get_143_NotificationWindow_Result;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.WebView2.Source" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                // Property: WebView2.Source
                xamlMember = new XamlMember(this, "Source", "System.Uri");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_144_WebView2_Source;
                xamlMember.Setter = set_144_WebView2_Source;
                break;
                case  "Microsoft.UI.Xaml.Controls.WebView2.CanGoBack" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                // Property: WebView2.CanGoBack
                xamlMember = new XamlMember(this, "CanGoBack", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_145_WebView2_CanGoBack;
                xamlMember.Setter = set_145_WebView2_CanGoBack;
                break;
                case  "Microsoft.UI.Xaml.Controls.WebView2.CanGoForward" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                // Property: WebView2.CanGoForward
                xamlMember = new XamlMember(this, "CanGoForward", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_146_WebView2_CanGoForward;
                xamlMember.Setter = set_146_WebView2_CanGoForward;
                break;
                case  "Microsoft.UI.Xaml.Controls.WebView2.CoreWebView2" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                // Property: WebView2.CoreWebView2
                xamlMember = new XamlMember(this, "CoreWebView2", "Microsoft.Web.WebView2.Core.CoreWebView2");
                xamlMember.Getter = get_147_WebView2_CoreWebView2;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.WebView2.DefaultBackgroundColor" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.WebView2");
                // Property: WebView2.DefaultBackgroundColor
                xamlMember = new XamlMember(this, "DefaultBackgroundColor", "Windows.UI.Color");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_148_WebView2_DefaultBackgroundColor;
                xamlMember.Setter = set_148_WebView2_DefaultBackgroundColor;
                break;
                case  "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                // Property: ProgressRing.IsActive
                xamlMember = new XamlMember(this, "IsActive", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_149_ProgressRing_IsActive;
                xamlMember.Setter = set_149_ProgressRing_IsActive;
                break;
                case  "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                // Property: ProgressRing.IsIndeterminate
                xamlMember = new XamlMember(this, "IsIndeterminate", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_150_ProgressRing_IsIndeterminate;
                xamlMember.Setter = set_150_ProgressRing_IsIndeterminate;
                break;
                case  "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                // Property: ProgressRing.Maximum
                xamlMember = new XamlMember(this, "Maximum", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_151_ProgressRing_Maximum;
                xamlMember.Setter = set_151_ProgressRing_Maximum;
                break;
                case  "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                // Property: ProgressRing.Minimum
                xamlMember = new XamlMember(this, "Minimum", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_152_ProgressRing_Minimum;
                xamlMember.Setter = set_152_ProgressRing_Minimum;
                break;
                case  "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                // Property: ProgressRing.TemplateSettings
                xamlMember = new XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                xamlMember.Getter = get_153_ProgressRing_TemplateSettings;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.ProgressRing.Value" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                // Property: ProgressRing.Value
                xamlMember = new XamlMember(this, "Value", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_154_ProgressRing_Value;
                xamlMember.Setter = set_154_ProgressRing_Value;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.OAuth2DialogWindow.Model" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.OAuth2DialogWindow");
                // Property: OAuth2DialogWindow.Model
                xamlMember = new XamlMember(this, "Model", "DesktopClient.Agent.Library.ViewModels.OAuth2ViewModel");
                xamlMember.Getter = get_155_OAuth2DialogWindow_Model;
                xamlMember.Setter = set_155_OAuth2DialogWindow_Model;
                break;
                case  "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                // Property: ItemsRepeater.ItemTemplate
                xamlMember = new XamlMember(this, "ItemTemplate", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_156_ItemsRepeater_ItemTemplate;
                xamlMember.Setter = set_156_ItemsRepeater_ItemTemplate;
                break;
                case  "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                // Property: ItemsRepeater.ItemsSource
                xamlMember = new XamlMember(this, "ItemsSource", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_157_ItemsRepeater_ItemsSource;
                xamlMember.Setter = set_157_ItemsRepeater_ItemsSource;
                break;
                case  "Microsoft.UI.Xaml.Controls.ItemsRepeater.Layout" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                // Property: ItemsRepeater.Layout
                xamlMember = new XamlMember(this, "Layout", "Microsoft.UI.Xaml.Controls.Layout");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_158_ItemsRepeater_Layout;
                xamlMember.Setter = set_158_ItemsRepeater_Layout;
                break;
                case  "Microsoft.UI.Xaml.Controls.ItemsRepeater.Background" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                // Property: ItemsRepeater.Background
                xamlMember = new XamlMember(this, "Background", "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_159_ItemsRepeater_Background;
                xamlMember.Setter = set_159_ItemsRepeater_Background;
                break;
                case  "Microsoft.UI.Xaml.Controls.ItemsRepeater.HorizontalCacheLength" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                // Property: ItemsRepeater.HorizontalCacheLength
                xamlMember = new XamlMember(this, "HorizontalCacheLength", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_160_ItemsRepeater_HorizontalCacheLength;
                xamlMember.Setter = set_160_ItemsRepeater_HorizontalCacheLength;
                break;
                case  "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTransitionProvider" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                // Property: ItemsRepeater.ItemTransitionProvider
                xamlMember = new XamlMember(this, "ItemTransitionProvider", "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_161_ItemsRepeater_ItemTransitionProvider;
                xamlMember.Setter = set_161_ItemsRepeater_ItemTransitionProvider;
                break;
                case  "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSourceView" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                // Property: ItemsRepeater.ItemsSourceView
                xamlMember = new XamlMember(this, "ItemsSourceView", "Microsoft.UI.Xaml.Controls.ItemsSourceView");
                xamlMember.Getter = get_162_ItemsRepeater_ItemsSourceView;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.ItemsRepeater.VerticalCacheLength" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                // Property: ItemsRepeater.VerticalCacheLength
                xamlMember = new XamlMember(this, "VerticalCacheLength", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_163_ItemsRepeater_VerticalCacheLength;
                xamlMember.Setter = set_163_ItemsRepeater_VerticalCacheLength;
                break;
                case  "Microsoft.UI.Xaml.Controls.StackLayout.Orientation" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.StackLayout");
                // Property: StackLayout.Orientation
                xamlMember = new XamlMember(this, "Orientation", "Microsoft.UI.Xaml.Controls.Orientation");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_164_StackLayout_Orientation;
                xamlMember.Setter = set_164_StackLayout_Orientation;
                break;
                case  "Microsoft.UI.Xaml.Controls.StackLayout.Spacing" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.StackLayout");
                // Property: StackLayout.Spacing
                xamlMember = new XamlMember(this, "Spacing", "Double");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_165_StackLayout_Spacing;
                xamlMember.Setter = set_165_StackLayout_Spacing;
                break;
                case  "Microsoft.UI.Xaml.Controls.Layout.IndexBasedLayoutOrientation" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout");
                // Property: Layout.IndexBasedLayoutOrientation
                xamlMember = new XamlMember(this, "IndexBasedLayoutOrientation", "Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation");
                xamlMember.Getter = get_166_Layout_IndexBasedLayoutOrientation;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector.ButtonFieldTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector");
                // Property: UserInteractionContentTemplateSelector.ButtonFieldTemplate
                xamlMember = new XamlMember(this, "ButtonFieldTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_167_UserInteractionContentTemplateSelector_ButtonFieldTemplate;
                xamlMember.Setter = set_167_UserInteractionContentTemplateSelector_ButtonFieldTemplate;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector.ListFieldItemTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector");
                // Property: UserInteractionContentTemplateSelector.ListFieldItemTemplate
                xamlMember = new XamlMember(this, "ListFieldItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_168_UserInteractionContentTemplateSelector_ListFieldItemTemplate;
                xamlMember.Setter = set_168_UserInteractionContentTemplateSelector_ListFieldItemTemplate;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector.ListFieldTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector");
                // Property: UserInteractionContentTemplateSelector.ListFieldTemplate
                xamlMember = new XamlMember(this, "ListFieldTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_169_UserInteractionContentTemplateSelector_ListFieldTemplate;
                xamlMember.Setter = set_169_UserInteractionContentTemplateSelector_ListFieldTemplate;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector.MultiSelectFieldTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector");
                // Property: UserInteractionContentTemplateSelector.MultiSelectFieldTemplate
                xamlMember = new XamlMember(this, "MultiSelectFieldTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_170_UserInteractionContentTemplateSelector_MultiSelectFieldTemplate;
                xamlMember.Setter = set_170_UserInteractionContentTemplateSelector_MultiSelectFieldTemplate;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector.TextFieldTemplate" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector");
                // Property: UserInteractionContentTemplateSelector.TextFieldTemplate
                xamlMember = new XamlMember(this, "TextFieldTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.Getter = get_171_UserInteractionContentTemplateSelector_TextFieldTemplate;
                xamlMember.Setter = set_171_UserInteractionContentTemplateSelector_TextFieldTemplate;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.ScriptInteractionWindow.QuestionResult" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.ScriptInteractionWindow");
                // Property: ScriptInteractionWindow.QuestionResult
                xamlMember = new XamlMember(this, "QuestionResult", "DesktopClient.Agent.Library.Providers.UI.QuestionResult");
                xamlMember.Getter = get_172_ScriptInteractionWindow_QuestionResult;
                xamlMember.Setter = set_172_ScriptInteractionWindow_QuestionResult;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.ScriptInteractionWindow.ShowedJobDetails" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.ScriptInteractionWindow");
                // Property: ScriptInteractionWindow.ShowedJobDetails
                xamlMember = new XamlMember(this, "ShowedJobDetails", "String");
                xamlMember.Getter = get_173_ScriptInteractionWindow_ShowedJobDetails;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.LabelWithProgressRing.ProgressRingVisibility" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.LabelWithProgressRing");
                // Property: LabelWithProgressRing.ProgressRingVisibility
                xamlMember = new XamlMember(this, "ProgressRingVisibility", "Microsoft.UI.Xaml.Visibility");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_174_LabelWithProgressRing_ProgressRingVisibility;
                xamlMember.Setter = set_174_LabelWithProgressRing_ProgressRingVisibility;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserControls.LabelWithProgressRing.Text" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserControls.LabelWithProgressRing");
                // Property: LabelWithProgressRing.Text
                xamlMember = new XamlMember(this, "Text", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_175_LabelWithProgressRing_Text;
                xamlMember.Setter = set_175_LabelWithProgressRing_Text;
                break;
                case  "DesktopClient.Agent.Win.Controls.ExtendedItemsRepeater.AlternateBackground" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.Controls.ExtendedItemsRepeater");
                // Property: ExtendedItemsRepeater.AlternateBackground
                xamlMember = new XamlMember(this, "AlternateBackground", "Microsoft.UI.Xaml.Media.Brush");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_176_ExtendedItemsRepeater_AlternateBackground;
                xamlMember.Setter = set_176_ExtendedItemsRepeater_AlternateBackground;
                break;
                case  "DesktopClient.Agent.Win.Controls.ExtendedItemsRepeater.AlternateForTag" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.Controls.ExtendedItemsRepeater");
                // Property: ExtendedItemsRepeater.AlternateForTag
                xamlMember = new XamlMember(this, "AlternateForTag", "String");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_177_ExtendedItemsRepeater_AlternateForTag;
                xamlMember.Setter = set_177_ExtendedItemsRepeater_AlternateForTag;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserStateWindow.ContextMenuViewModel" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserStateWindow");
                // Property: UserStateWindow.ContextMenuViewModel
                xamlMember = new XamlMember(this, "ContextMenuViewModel", "DesktopClient.Agent.Library.ViewModels.ContextMenuViewModel");
                xamlMember.Getter = get_178_UserStateWindow_ContextMenuViewModel;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserStateWindow.StateViewModel" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserStateWindow");
                // Property: UserStateWindow.StateViewModel
                xamlMember = new XamlMember(this, "StateViewModel", "DesktopClient.Agent.Library.ViewModels.StateViewModel");
                xamlMember.Getter = get_179_UserStateWindow_StateViewModel;
                xamlMember.SetIsReadOnly();
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserStateWindow._iconImageSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserStateWindow");
                // Property: UserStateWindow._iconImageSource
                xamlMember = new XamlMember(this, "_iconImageSource", "Microsoft.UI.Xaml.Media.ImageSource");
                xamlMember.Getter = get_180_UserStateWindow__iconImageSource;
                xamlMember.Setter = set_180_UserStateWindow__iconImageSource;
                break;
                case  "DesktopClient.Agent.Win.UiWindows.UserStateWindow.IconImageSource" :
                _ = (XamlUserType)(object)GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.UserStateWindow");
                // Property: UserStateWindow.IconImageSource
                xamlMember = new XamlMember(this, "IconImageSource", "Microsoft.UI.Xaml.Media.ImageSource");
                xamlMember.Getter = get_181_UserStateWindow_IconImageSource;
                xamlMember.Setter = set_181_UserStateWindow_IconImageSource;
                break;
                case  "Microsoft.UI.Xaml.Controls.TreeViewNode.Children" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                // Property: TreeViewNode.Children
                xamlMember = new XamlMember(this, "Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                xamlMember.Getter = get_182_TreeViewNode_Children;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.TreeViewNode.Content" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                // Property: TreeViewNode.Content
                xamlMember = new XamlMember(this, "Content", "Object");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_183_TreeViewNode_Content;
                xamlMember.Setter = set_183_TreeViewNode_Content;
                break;
                case  "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                // Property: TreeViewNode.Depth
                xamlMember = new XamlMember(this, "Depth", "Int32");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_184_TreeViewNode_Depth;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                // Property: TreeViewNode.HasChildren
                xamlMember = new XamlMember(this, "HasChildren", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_185_TreeViewNode_HasChildren;
                xamlMember.SetIsReadOnly();
                break;
                case  "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                // Property: TreeViewNode.HasUnrealizedChildren
                xamlMember = new XamlMember(this, "HasUnrealizedChildren", "Boolean");
                xamlMember.Getter = get_186_TreeViewNode_HasUnrealizedChildren;
                xamlMember.Setter = set_186_TreeViewNode_HasUnrealizedChildren;
                break;
                case  "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                // Property: TreeViewNode.IsExpanded
                xamlMember = new XamlMember(this, "IsExpanded", "Boolean");
                xamlMember.SetIsDependencyProperty();
                xamlMember.Getter = get_187_TreeViewNode_IsExpanded;
                xamlMember.Setter = set_187_TreeViewNode_IsExpanded;
                break;
                case  "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent" :
                _ = (XamlUserType)(object)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                // Property: TreeViewNode.Parent
                xamlMember = new XamlMember(this, "Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_188_TreeViewNode_Parent;
                xamlMember.SetIsReadOnly();
                break;
            }
            return xamlMember;
        }
    }
}

#pragma warning restore 1591
