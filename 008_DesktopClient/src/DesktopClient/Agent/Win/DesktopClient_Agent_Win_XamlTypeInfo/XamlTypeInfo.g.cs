using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Runtime.CompilerServices;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml.Data;
using global::Microsoft.UI.Xaml.Input;
using global::Microsoft.UI.Xaml.Media;
using global::Microsoft.UI.Xaml.Media.Animation;
using global::Microsoft.UI.Xaml.Media.Imaging;
using global::Microsoft.UI.Xaml.Navigation;
using global::Microsoft.UI.Xaml.Shapes;
using global::Microsoft.UI.Xaml.Controls;
using global::Microsoft.UI.Xaml.Controls.Primitives;
using global::Microsoft.UI.Xaml.Documents;
using global::DesktopClient.Agent.Library.Collections;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Win.UiWindows;
using global::Microsoft.Xaml.Interactivity;
using global::Microsoft.UI.Xaml;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Win.CustomUiControls;
using global::Microsoft.UI.Xaml;
using global::DesktopClient.Agent.Library.ViewModels;
using global::CommunityToolkit.WinUI.UI.Converters;
using global::DesktopClient.Agent.Win.UiWindows;
using global::DesktopClient.Agent.Win.CustomUiControls;
using global::Microsoft.Xaml.Interactivity;
using global::Microsoft.UI.Xaml;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Library.Converters;
using global::DesktopClient.Agent.Win.UiWindows;
using global::DesktopClient.Agent.Win.CustomUiControls;
using global::Microsoft.Xaml.Interactivity;
using global::Microsoft.UI.Xaml;
using global::CommunityToolkit.WinUI.UI.Controls;
using global::DesktopClient.Agent.Library.Providers.UI;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Win.CustomUiControls;
using global::Microsoft.UI.Xaml;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Win.UiWindows;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Win.CustomUiControls;
using global::DesktopClient.Agent.Win.UiWindows;
using global::Microsoft.Xaml.Interactivity;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Win.CustomUiControls;
using global::DesktopClient.Agent.Win.UiWindows;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml.Controls;
using global::Microsoft.UI.Xaml.Controls;
using global::Windows.UI;
using global::Microsoft.Xaml.Interactivity;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Win.CustomUiControls;
using global::Microsoft.UI.Xaml;
using global::H.NotifyIcon;
using global::System.Runtime.InteropServices;
using global::DesktopClient.Agent.Library.ViewModels;
using global::DesktopClient.Agent.Win.CustomUiControls;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml.Controls;
using global::Microsoft.UI.Xaml.Controls;
using global::Microsoft.UI.Xaml;


namespace DesktopClient.Agent.Win.DesktopClient_Agent_Win_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
		private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
		{
			global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType type = null;

            global::System.String typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];
            switch (typeIndex)
            {
                case 0: //  global::Microsoft.UI.Xaml.Controls.XamlControlsResources
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase0 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    userAsBase0.Activator = Activate_0_XamlControlsResources;
                    userAsBase0.DictionaryAdd = MapAdd_0_XamlControlsResources;
                    userAsBase0.AddMemberName("UseCompactResources");
                    type = userAsBase0;
                    break;

                case 1: //  global::System.String
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 2: //  global::System.Object
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 3: //  global::System.Boolean
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 4: //  global::CommunityToolkit.WinUI.UI.Converters.BoolToVisibilityConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase4 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter"));
                    userAsBase4.Activator = Activate_4_BoolToVisibilityConverter;
                    type = userAsBase4;
                    break;

                case 5: //  global::CommunityToolkit.WinUI.UI.Converters.BoolToObjectConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase5 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase5.Activator = Activate_5_BoolToObjectConverter;
                    userAsBase5.AddMemberName("TrueValue");
                    userAsBase5.AddMemberName("FalseValue");
                    type = userAsBase5;
                    break;

                case 6: //  global::Microsoft.UI.Xaml.Visibility
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 7: //  global::InvertedBooleanToVisibilityConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase7 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase7.Activator = Activate_7_InvertedBooleanToVisibilityConverter;
                    userAsBase7.SetIsLocalType();
                    type = userAsBase7;
                    break;

                case 8: //  global::InvertedBooleanConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase8 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase8.Activator = Activate_8_InvertedBooleanConverter;
                    userAsBase8.SetIsLocalType();
                    type = userAsBase8;
                    break;

                case 9: //  global::UpperCaseConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase9 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase9.Activator = Activate_9_UpperCaseConverter;
                    userAsBase9.SetIsLocalType();
                    type = userAsBase9;
                    break;

                case 10: //  global::LocalizedStringConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase10 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase10.Activator = Activate_10_LocalizedStringConverter;
                    userAsBase10.SetIsLocalType();
                    type = userAsBase10;
                    break;

                case 11: //  global::FirstLetterCapitalConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase11 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase11.Activator = Activate_11_FirstLetterCapitalConverter;
                    userAsBase11.SetIsLocalType();
                    type = userAsBase11;
                    break;

                case 12: //  global::CommunityToolkit.WinUI.UI.Converters.StringVisibilityConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase12 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.EmptyStringToObjectConverter"));
                    userAsBase12.Activator = Activate_12_StringVisibilityConverter;
                    type = userAsBase12;
                    break;

                case 13: //  global::CommunityToolkit.WinUI.UI.Converters.EmptyStringToObjectConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase13 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.EmptyObjectToObjectConverter"));
                    userAsBase13.Activator = Activate_13_EmptyStringToObjectConverter;
                    type = userAsBase13;
                    break;

                case 14: //  global::CommunityToolkit.WinUI.UI.Converters.EmptyObjectToObjectConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase14 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase14.Activator = Activate_14_EmptyObjectToObjectConverter;
                    userAsBase14.AddMemberName("NotEmptyValue");
                    userAsBase14.AddMemberName("EmptyValue");
                    type = userAsBase14;
                    break;

                case 15: //  global::InverseStringVisibilityConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase15 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase15.Activator = Activate_15_InverseStringVisibilityConverter;
                    userAsBase15.SetIsLocalType();
                    type = userAsBase15;
                    break;

                case 16: //  global::CommunityToolkit.WinUI.UI.Converters.DoubleToVisibilityConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase16 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter"));
                    userAsBase16.Activator = Activate_16_DoubleToVisibilityConverter;
                    type = userAsBase16;
                    break;

                case 17: //  global::CommunityToolkit.WinUI.UI.Converters.DoubleToObjectConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase17 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase17.Activator = Activate_17_DoubleToObjectConverter;
                    userAsBase17.AddMemberName("FalseValue");
                    userAsBase17.AddMemberName("GreaterThan");
                    userAsBase17.AddMemberName("TrueValue");
                    userAsBase17.AddMemberName("NullValue");
                    userAsBase17.AddMemberName("LessThan");
                    type = userAsBase17;
                    break;

                case 18: //  global::System.Double
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 19: //  global::IntToEnumConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase19 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase19.Activator = Activate_19_IntToEnumConverter;
                    userAsBase19.AddMemberName("Type");
                    userAsBase19.SetIsLocalType();
                    type = userAsBase19;
                    break;

                case 20: //  global::System.Type
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase20 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Reflection.MemberInfo"));
                    userAsBase20.SetIsReturnTypeStub();
                    type = userAsBase20;
                    break;

                case 21:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase21 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type = userAsBase21;
                    break;

                case 22: //  global::DesktopClient.Shared.RestApi.Models.SearchMode
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase22 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userAsBase22.AddEnumValue("Contains", global::DesktopClient.Shared.RestApi.Models.SearchMode.Contains);
                    userAsBase22.AddEnumValue("StartsWith", global::DesktopClient.Shared.RestApi.Models.SearchMode.StartsWith);
                    type = userAsBase22;
                    break;

                case 23: //  global::System.Enum
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase23 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type = userAsBase23;
                    break;

                case 24: //  global::System.ValueType
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase24 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type = userAsBase24;
                    break;

                case 25: //  global::DesktopClient.Shared.RestApi.Models.SearchProperty
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase25 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userAsBase25.AddEnumValue("Code", global::DesktopClient.Shared.RestApi.Models.SearchProperty.Code);
                    userAsBase25.AddEnumValue("Name", global::DesktopClient.Shared.RestApi.Models.SearchProperty.Name);
                    userAsBase25.AddEnumValue("CodeOrName", global::DesktopClient.Shared.RestApi.Models.SearchProperty.CodeOrName);
                    type = userAsBase25;
                    break;

                case 26:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase26 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userAsBase26.AddMemberName("Left");
                    userAsBase26.AddMemberName("Top");
                    userAsBase26.AddMemberName("Right");
                    userAsBase26.AddMemberName("Bottom");
                    type = userAsBase26;
                    break;

                case 27: //  global::Microsoft.UI.Xaml.Controls.SplitButton
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase27 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userAsBase27.Activator = Activate_27_SplitButton;
                    userAsBase27.AddMemberName("Command");
                    userAsBase27.AddMemberName("CommandParameter");
                    userAsBase27.AddMemberName("Flyout");
                    type = userAsBase27;
                    break;

                case 28: //  global::System.Int32
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 29:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase29 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    userAsBase29.SetIsReturnTypeStub();
                    type = userAsBase29;
                    break;

                case 30: //  global::System.Char
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 31:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 32: //  global::Microsoft.UI.Xaml.Controls.AnimatedIcon
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase32 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.IconElement"));
                    userAsBase32.Activator = Activate_32_AnimatedIcon;
                    userAsBase32.SetContentPropertyName("Microsoft.UI.Xaml.Controls.AnimatedIcon.Source");
                    userAsBase32.AddMemberName("Source");
                    userAsBase32.AddMemberName("FallbackIconSource");
                    userAsBase32.AddMemberName("MirroredWhenRightToLeft");
                    userAsBase32.AddMemberName("State");
                    type = userAsBase32;
                    break;

                case 33:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 34:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase34 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    userAsBase34.SetIsReturnTypeStub();
                    type = userAsBase34;
                    break;

                case 35:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 36:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 37: //  global::Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedChevronDownSmallVisualSource
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase37 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase37.Activator = Activate_37_AnimatedChevronDownSmallVisualSource;
                    userAsBase37.AddMemberName("Markers");
                    type = userAsBase37;
                    break;

                case 38:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase38 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    userAsBase38.SetIsReturnTypeStub();
                    type = userAsBase38;
                    break;

                case 39:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 40:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 41: //  global::Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedAcceptVisualSource
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase41 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase41.Activator = Activate_41_AnimatedAcceptVisualSource;
                    userAsBase41.AddMemberName("Markers");
                    type = userAsBase41;
                    break;

                case 42: //  global::Windows.UI.Color
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase42 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userAsBase42.AddMemberName("A");
                    userAsBase42.AddMemberName("R");
                    userAsBase42.AddMemberName("G");
                    userAsBase42.AddMemberName("B");
                    type = userAsBase42;
                    break;

                case 43: //  global::System.Nullable<global::Windows.UI.Color>
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase43 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userAsBase43.SetIsReturnTypeStub();
                    type = userAsBase43;
                    break;

                case 44:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 45: //  global::CopyButton
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase45 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    userAsBase45.Activator = Activate_45_CopyButton;
                    userAsBase45.AddMemberName("TextCopyToClipboard");
                    userAsBase45.SetIsLocalType();
                    type = userAsBase45;
                    break;

                case 46:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 47: //  global::H.NotifyIcon.TaskbarIcon
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase47 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    userAsBase47.Activator = Activate_47_TaskbarIcon;
                    userAsBase47.AddMemberName("ContextMenuMode");
                    userAsBase47.AddMemberName("NoLeftClickDelay");
                    userAsBase47.AddMemberName("TrayIcon");
                    userAsBase47.AddMemberName("IsCreated");
                    userAsBase47.AddMemberName("IsDisposed");
                    userAsBase47.AddMemberName("SupportsCustomToolTips");
                    userAsBase47.AddMemberName("DoubleClickCommand");
                    userAsBase47.AddMemberName("DoubleClickCommandParameter");
                    userAsBase47.AddMemberName("LeftClickCommand");
                    userAsBase47.AddMemberName("LeftClickCommandParameter");
                    userAsBase47.AddMemberName("RightClickCommand");
                    userAsBase47.AddMemberName("RightClickCommandParameter");
                    userAsBase47.AddMemberName("MiddleClickCommand");
                    userAsBase47.AddMemberName("MiddleClickCommandParameter");
                    userAsBase47.AddMemberName("MenuActivation");
                    userAsBase47.AddMemberName("IconSource");
                    userAsBase47.AddMemberName("PopupActivation");
                    userAsBase47.AddMemberName("TrayPopup");
                    userAsBase47.AddMemberName("TrayPopupResolved");
                    userAsBase47.AddMemberName("PopupPlacement");
                    userAsBase47.AddMemberName("PopupOffset");
                    userAsBase47.AddMemberName("Id");
                    userAsBase47.AddMemberName("CustomName");
                    userAsBase47.AddMemberName("Icon");
                    userAsBase47.AddMemberName("ToolTipText");
                    userAsBase47.AddMemberName("TrayToolTip");
                    userAsBase47.AddMemberName("TrayToolTipResolved");
                    userAsBase47.AddMemberName("ParentTaskbarIcon");
                    type = userAsBase47;
                    break;

                case 48:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 49: //  global::H.NotifyIcon.ContextMenuMode
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase49 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userAsBase49.AddEnumValue("PopupMenu", global::H.NotifyIcon.ContextMenuMode.PopupMenu);
                    userAsBase49.AddEnumValue("SecondWindow", global::H.NotifyIcon.ContextMenuMode.SecondWindow);
                    userAsBase49.AddEnumValue("ActiveWindow", global::H.NotifyIcon.ContextMenuMode.ActiveWindow);
                    type = userAsBase49;
                    break;

                case 50:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase50 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase50.SetIsReturnTypeStub();
                    type = userAsBase50;
                    break;

                case 51: //  global::H.NotifyIcon.Core.PopupActivationMode
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase51 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userAsBase51.AddEnumValue("LeftClick", global::H.NotifyIcon.Core.PopupActivationMode.LeftClick);
                    userAsBase51.AddEnumValue("RightClick", global::H.NotifyIcon.Core.PopupActivationMode.RightClick);
                    userAsBase51.AddEnumValue("DoubleClick", global::H.NotifyIcon.Core.PopupActivationMode.DoubleClick);
                    userAsBase51.AddEnumValue("LeftOrRightClick", global::H.NotifyIcon.Core.PopupActivationMode.LeftOrRightClick);
                    userAsBase51.AddEnumValue("LeftOrDoubleClick", global::H.NotifyIcon.Core.PopupActivationMode.LeftOrDoubleClick);
                    userAsBase51.AddEnumValue("MiddleClick", global::H.NotifyIcon.Core.PopupActivationMode.MiddleClick);
                    userAsBase51.AddEnumValue("All", global::H.NotifyIcon.Core.PopupActivationMode.All);
                    userAsBase51.AddEnumValue("None", global::H.NotifyIcon.Core.PopupActivationMode.None);
                    type = userAsBase51;
                    break;

                case 52: //  global::Windows.Foundation.Point
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 53: //  global::Microsoft.UI.Xaml.Thickness
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 54: //  global::H.NotifyIcon.Core.PopupPlacementMode
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 55: //  global::System.Int64
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 56:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase56 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userAsBase56.SetIsReturnTypeStub();
                    type = userAsBase56;
                    break;

                case 57:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase57 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.MarshalByRefObject"));
                    userAsBase57.SetIsReturnTypeStub();
                    type = userAsBase57;
                    break;

                case 58:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase58 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type = userAsBase58;
                    break;

                case 59:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 60: //  global::DesktopClient.Agent.Win.CustomUiControls.ContextMenu
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase60 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.MenuFlyout"));
                    userAsBase60.Activator = Activate_60_ContextMenu;
                    userAsBase60.SetIsLocalType();
                    type = userAsBase60;
                    break;

                case 61: //  global::Microsoft.UI.Xaml.Controls.MenuFlyoutPlacementMode
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 62: //  global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 63: //  global::DesktopClient.Agent.Win.UiWindows.BaseWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase63 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    userAsBase63.AddMemberName("HWnd");
                    userAsBase63.AddMemberName("WindowId");
                    userAsBase63.AddMemberName("ContentAsFrameworkElement");
                    userAsBase63.SetIsLocalType();
                    type = userAsBase63;
                    break;

                case 64:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 65:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase65 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userAsBase65.SetIsReturnTypeStub();
                    userAsBase65.SetIsLocalType();
                    type = userAsBase65;
                    break;

                case 66:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase66 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userAsBase66.SetIsReturnTypeStub();
                    type = userAsBase66;
                    break;

                case 67: //  global::DesktopClient.Agent.Win.UiWindows.AddJobToBillWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase67 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase67.AddMemberName("Model");
                    userAsBase67.SetIsLocalType();
                    type = userAsBase67;
                    break;

                case 68:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase68 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    userAsBase68.SetIsReturnTypeStub();
                    type = userAsBase68;
                    break;

                case 69:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase69 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type = userAsBase69;
                    break;

                case 70: //  global::ControlDisabler
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase70 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase70.Activator = Activate_70_ControlDisabler;
                    userAsBase70.AddMemberName("DisableWholeWindow");
                    userAsBase70.AddMemberName("IsDisabled");
                    userAsBase70.AddMemberName("IsDisabledInternal");
                    userAsBase70.AddMemberName("DisabledAtLeastFor");
                    userAsBase70.AddMemberName("InnerContent");
                    userAsBase70.SetIsLocalType();
                    type = userAsBase70;
                    break;

                case 71: //  global::System.TimeSpan
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 72: //  global::System.Nullable<global::System.TimeSpan>
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase72 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userAsBase72.SetIsReturnTypeStub();
                    type = userAsBase72;
                    break;

                case 73: //  global::TwoSidePanelWithFooter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase73 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase73.Activator = Activate_73_TwoSidePanelWithFooter;
                    userAsBase73.AddMemberName("IsLoading");
                    userAsBase73.AddMemberName("LeftPanelContent");
                    userAsBase73.AddMemberName("LoadingContent");
                    userAsBase73.AddMemberName("RightPanelContent");
                    userAsBase73.AddMemberName("FooterContent");
                    userAsBase73.AddMemberName("LeftPanelWidth");
                    userAsBase73.AddMemberName("RightPanelWidth");
                    userAsBase73.SetIsLocalType();
                    type = userAsBase73;
                    break;

                case 74: //  global::ListViewExtended
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase74 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase74.Activator = Activate_74_ListViewExtended;
                    userAsBase74.AddMemberName("Title");
                    userAsBase74.AddMemberName("ExpandableListItem");
                    userAsBase74.AddMemberName("ItemsSource");
                    userAsBase74.AddMemberName("SelectAllVisibility");
                    userAsBase74.AddMemberName("ItemTemplate");
                    userAsBase74.AddMemberName("SelectAllChecked");
                    userAsBase74.SetIsLocalType();
                    type = userAsBase74;
                    break;

                case 75:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase75 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.Collections.RangeObservableCollection`1<DesktopClient.Agent.Library.ViewModels.IListItemView>"));
                    userAsBase75.CollectionAdd = VectorAdd_75_UiRangeObservableCollection;
                    userAsBase75.SetIsReturnTypeStub();
                    type = userAsBase75;
                    break;

                case 76: //  global::DesktopClient.Agent.Library.Collections.RangeObservableCollection<global::DesktopClient.Agent.Library.ViewModels.IListItemView>
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase76 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.ObservableCollection`1<DesktopClient.Agent.Library.ViewModels.IListItemView>"));
                    userAsBase76.Activator = Activate_76_RangeObservableCollection;
                    userAsBase76.CollectionAdd = VectorAdd_76_RangeObservableCollection;
                    type = userAsBase76;
                    break;

                case 77: //  global::System.Collections.ObjectModel.ObservableCollection<global::DesktopClient.Agent.Library.ViewModels.IListItemView>
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase77 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<DesktopClient.Agent.Library.ViewModels.IListItemView>"));
                    userAsBase77.Activator = Activate_77_ObservableCollection;
                    userAsBase77.CollectionAdd = VectorAdd_77_ObservableCollection;
                    type = userAsBase77;
                    break;

                case 78: //  global::System.Collections.ObjectModel.Collection<global::DesktopClient.Agent.Library.ViewModels.IListItemView>
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase78 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase78.Activator = Activate_78_Collection;
                    userAsBase78.CollectionAdd = VectorAdd_78_Collection;
                    type = userAsBase78;
                    break;

                case 79: //  global::SelectableListItemBase
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase79 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    userAsBase79.AddMemberName("Name");
                    userAsBase79.AddMemberName("Details");
                    userAsBase79.AddMemberName("Selected");
                    userAsBase79.AddMemberName("Item");
                    type = userAsBase79;
                    break;

                case 80: //  global::TwoSidePanelWithFooter.LoadingContentMode
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 81: //  global::Microsoft.UI.Xaml.UIElement
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 82: //  global::FooterWithButtons
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase82 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase82.Activator = Activate_82_FooterWithButtons;
                    userAsBase82.AddMemberName("DeleteButtonVisibility");
                    userAsBase82.AddMemberName("IsConfirmButtonEnabled");
                    userAsBase82.AddMemberName("LoggedUser");
                    userAsBase82.AddMemberName("ConfirmButtonContent");
                    userAsBase82.AddMemberName("IsDeleteButtonEnabled");
                    userAsBase82.SetIsLocalType();
                    type = userAsBase82;
                    break;

                case 83:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase83 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    userAsBase83.SetIsReturnTypeStub();
                    type = userAsBase83;
                    break;

                case 84: //  global::Microsoft.Xaml.Interactivity.Interaction
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase84 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase84.AddMemberName("Behaviors");
                    type = userAsBase84;
                    break;

                case 85: //  global::Microsoft.Xaml.Interactivity.BehaviorCollection
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase85 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObjectCollection"));
                    userAsBase85.CollectionAdd = VectorAdd_85_BehaviorCollection;
                    userAsBase85.SetIsReturnTypeStub();
                    type = userAsBase85;
                    break;

                case 86: //  global::Microsoft.Xaml.Interactivity.IBehavior
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 87: //  global::Microsoft.Xaml.Interactions.Core.EventTriggerBehavior
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase87 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.Xaml.Interactivity.Trigger"));
                    userAsBase87.Activator = Activate_87_EventTriggerBehavior;
                    userAsBase87.SetContentPropertyName("Microsoft.Xaml.Interactivity.Trigger.Actions");
                    userAsBase87.AddMemberName("EventName");
                    userAsBase87.AddMemberName("SourceObject");
                    type = userAsBase87;
                    break;

                case 88: //  global::Microsoft.Xaml.Interactivity.Trigger
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase88 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.Xaml.Interactivity.Behavior"));
                    userAsBase88.SetContentPropertyName("Microsoft.Xaml.Interactivity.Trigger.Actions");
                    userAsBase88.AddMemberName("Actions");
                    type = userAsBase88;
                    break;

                case 89: //  global::Microsoft.Xaml.Interactivity.Behavior
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase89 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase89.AddMemberName("AssociatedObject");
                    type = userAsBase89;
                    break;

                case 90: //  global::Microsoft.Xaml.Interactivity.ActionCollection
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase90 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObjectCollection"));
                    userAsBase90.CollectionAdd = VectorAdd_90_ActionCollection;
                    userAsBase90.SetIsReturnTypeStub();
                    type = userAsBase90;
                    break;

                case 91: //  global::Microsoft.Xaml.Interactions.Core.InvokeCommandAction
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase91 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase91.Activator = Activate_91_InvokeCommandAction;
                    userAsBase91.AddMemberName("Command");
                    userAsBase91.AddMemberName("CommandParameter");
                    userAsBase91.AddMemberName("InputConverter");
                    userAsBase91.AddMemberName("InputConverterParameter");
                    userAsBase91.AddMemberName("InputConverterLanguage");
                    type = userAsBase91;
                    break;

                case 92: //  global::Microsoft.Xaml.Interactivity.IAction
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 93: //  global::DesktopClient.Agent.Win.UiWindows.LoginDialogWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase93 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase93.AddMemberName("Model");
                    userAsBase93.SetIsLocalType();
                    type = userAsBase93;
                    break;

                case 94: //  global::DesktopClient.Agent.Library.ViewModels.LoginViewModel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase94 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    userAsBase94.SetIsReturnTypeStub();
                    type = userAsBase94;
                    break;

                case 95: //  global::DialogTypeToStringIconConverter
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase95 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase95.Activator = Activate_95_DialogTypeToStringIconConverter;
                    userAsBase95.SetIsLocalType();
                    type = userAsBase95;
                    break;

                case 96: //  global::DesktopClient.Agent.Win.UiWindows.ContentDialogPage
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase96 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userAsBase96.Activator = Activate_96_ContentDialogPage;
                    userAsBase96.AddMemberName("TextContent");
                    userAsBase96.AddMemberName("DialogTypeIcon");
                    userAsBase96.AddMemberName("DialogTypeIconColor");
                    userAsBase96.SetIsLocalType();
                    type = userAsBase96;
                    break;

                case 97:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 98: //  global::DesktopClient.Agent.Win.UiWindows.DialogType
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase98 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userAsBase98.AddEnumValue("Information", global::DesktopClient.Agent.Win.UiWindows.DialogType.Information);
                    userAsBase98.AddEnumValue("Warning", global::DesktopClient.Agent.Win.UiWindows.DialogType.Warning);
                    userAsBase98.AddEnumValue("Error", global::DesktopClient.Agent.Win.UiWindows.DialogType.Error);
                    userAsBase98.SetIsLocalType();
                    type = userAsBase98;
                    break;

                case 99: //  global::Microsoft.UI.Xaml.Controls.ContentDialogResult
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 100: //  global::DesktopClient.Agent.Win.UiWindows.DialogWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase100 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase100.SetIsLocalType();
                    type = userAsBase100;
                    break;

                case 101: //  global::Microsoft.UI.Xaml.Controls.InfoBar
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase101 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userAsBase101.Activator = Activate_101_InfoBar;
                    userAsBase101.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    userAsBase101.AddMemberName("Content");
                    userAsBase101.AddMemberName("IsClosable");
                    userAsBase101.AddMemberName("IsOpen");
                    userAsBase101.AddMemberName("Message");
                    userAsBase101.AddMemberName("Severity");
                    userAsBase101.AddMemberName("ActionButton");
                    userAsBase101.AddMemberName("CloseButtonCommand");
                    userAsBase101.AddMemberName("CloseButtonCommandParameter");
                    userAsBase101.AddMemberName("CloseButtonStyle");
                    userAsBase101.AddMemberName("ContentTemplate");
                    userAsBase101.AddMemberName("IconSource");
                    userAsBase101.AddMemberName("IsIconVisible");
                    userAsBase101.AddMemberName("TemplateSettings");
                    userAsBase101.AddMemberName("Title");
                    type = userAsBase101;
                    break;

                case 102:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 103: //  global::Microsoft.UI.Xaml.Controls.InfoBarSeverity
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase103 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userAsBase103.AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                    userAsBase103.AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                    userAsBase103.AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                    userAsBase103.AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                    type = userAsBase103;
                    break;

                case 104:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 105:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 106: //  global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase106 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase106.SetIsReturnTypeStub();
                    type = userAsBase106;
                    break;

                case 107: //  global::DesktopClient.Agent.Win.UiWindows.JobInfoPanel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase107 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase107.Activator = Activate_107_JobInfoPanel;
                    userAsBase107.AddMemberName("Job");
                    userAsBase107.SetIsLocalType();
                    type = userAsBase107;
                    break;

                case 108: //  global::DesktopClient.Agent.Library.ViewModels.DeleteProfileViewModel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase108 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    userAsBase108.SetIsReturnTypeStub();
                    type = userAsBase108;
                    break;

                case 109: //  global::DeleteButton
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase109 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase109.Activator = Activate_109_DeleteButton;
                    userAsBase109.SetIsLocalType();
                    type = userAsBase109;
                    break;

                case 110: //  global::Microsoft.UI.Xaml.Controls.ImageIcon
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase110 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.IconElement"));
                    userAsBase110.Activator = Activate_110_ImageIcon;
                    userAsBase110.AddMemberName("Source");
                    type = userAsBase110;
                    break;

                case 111: //  global::TagControl
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase111 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase111.Activator = Activate_111_TagControl;
                    userAsBase111.AddMemberName("Text");
                    userAsBase111.SetIsLocalType();
                    type = userAsBase111;
                    break;

                case 112:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase112 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase112.AddMemberName("Model");
                    userAsBase112.AddMemberName("Result");
                    userAsBase112.SetIsLocalType();
                    type = userAsBase112;
                    break;

                case 113: //  global::DesktopClient.Agent.Library.ViewModels.LoginViewModel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase113 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    userAsBase113.SetIsReturnTypeStub();
                    type = userAsBase113;
                    break;

                case 114:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase114 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase114.SetIsReturnTypeStub();
                    type = userAsBase114;
                    break;

                case 115: //  global::JobDetails
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase115 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase115.Activator = Activate_115_JobDetails;
                    userAsBase115.AddMemberName("Job");
                    userAsBase115.SetIsLocalType();
                    type = userAsBase115;
                    break;

                case 116: //  global::Microsoft.UI.Xaml.Controls.RadioButtons
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase116 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userAsBase116.Activator = Activate_116_RadioButtons;
                    userAsBase116.SetContentPropertyName("Microsoft.UI.Xaml.Controls.RadioButtons.Items");
                    userAsBase116.AddMemberName("Items");
                    userAsBase116.AddMemberName("MaxColumns");
                    userAsBase116.AddMemberName("SelectedIndex");
                    userAsBase116.AddMemberName("Header");
                    userAsBase116.AddMemberName("HeaderTemplate");
                    userAsBase116.AddMemberName("ItemTemplate");
                    userAsBase116.AddMemberName("ItemsSource");
                    userAsBase116.AddMemberName("SelectedItem");
                    type = userAsBase116;
                    break;

                case 117: //  global::System.Collections.Generic.IList<global::System.Object>
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase117 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    userAsBase117.CollectionAdd = VectorAdd_117_IList;
                    userAsBase117.SetIsReturnTypeStub();
                    type = userAsBase117;
                    break;

                case 118:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 119: //  global::Microsoft.Xaml.Interactions.Core.ChangePropertyAction
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase119 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase119.Activator = Activate_119_ChangePropertyAction;
                    userAsBase119.AddMemberName("PropertyName");
                    userAsBase119.AddMemberName("TargetObject");
                    userAsBase119.AddMemberName("Value");
                    type = userAsBase119;
                    break;

                case 120:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 121: //  global::DesktopClient.Agent.Win.UiWindows.LoadingDialogWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase121 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase121.AddMemberName("Model");
                    userAsBase121.SetIsLocalType();
                    type = userAsBase121;
                    break;

                case 122:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase122 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    userAsBase122.SetIsReturnTypeStub();
                    type = userAsBase122;
                    break;

                case 123: //  global::DesktopClient.Agent.Win.UiWindows.LogoutDialogWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase123 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase123.AddMemberName("Model");
                    userAsBase123.SetIsLocalType();
                    type = userAsBase123;
                    break;

                case 124: //  global::DesktopClient.Agent.Library.ViewModels.LogoutDialogViewModel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase124 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.BaseLoginViewModel"));
                    userAsBase124.SetIsReturnTypeStub();
                    type = userAsBase124;
                    break;

                case 125: //  global::DesktopClient.Agent.Library.ViewModels.BaseLoginViewModel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase125 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    type = userAsBase125;
                    break;

                case 126:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase126 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase126.AddMemberName("_iconImageSource");
                    userAsBase126.AddMemberName("IconImageSource");
                    userAsBase126.AddMemberName("AppTitle");
                    userAsBase126.AddMemberName("TextTitle");
                    userAsBase126.AddMemberName("TextMessage");
                    userAsBase126.AddMemberName("YesBtnText");
                    userAsBase126.AddMemberName("CancelBtnText");
                    userAsBase126.AddMemberName("UserInteraction");
                    userAsBase126.AddMemberName("Result");
                    userAsBase126.SetIsLocalType();
                    type = userAsBase126;
                    break;

                case 127: //  global::Microsoft.UI.Xaml.Controls.WebView2
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase127 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    userAsBase127.Activator = Activate_127_WebView2;
                    userAsBase127.AddMemberName("Source");
                    userAsBase127.AddMemberName("CanGoBack");
                    userAsBase127.AddMemberName("CanGoForward");
                    userAsBase127.AddMemberName("CoreWebView2");
                    userAsBase127.AddMemberName("DefaultBackgroundColor");
                    type = userAsBase127;
                    break;

                case 128: //  global::Microsoft.Web.WebView2.Core.CoreWebView2
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase128 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase128.SetIsReturnTypeStub();
                    type = userAsBase128;
                    break;

                case 129:
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase129 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase129.SetIsReturnTypeStub();
                    type = userAsBase129;
                    break;

                case 130: //  global::Microsoft.UI.Xaml.Controls.ProgressRing
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase130 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userAsBase130.Activator = Activate_130_ProgressRing;
                    userAsBase130.AddMemberName("IsActive");
                    userAsBase130.AddMemberName("IsIndeterminate");
                    userAsBase130.AddMemberName("Maximum");
                    userAsBase130.AddMemberName("Minimum");
                    userAsBase130.AddMemberName("TemplateSettings");
                    userAsBase130.AddMemberName("Value");
                    type = userAsBase130;
                    break;

                case 131: //  global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase131 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase131.SetIsReturnTypeStub();
                    type = userAsBase131;
                    break;

                case 132: //  global::DesktopClient.Agent.Win.UiWindows.NotificationDialogWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase132 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase132.AddMemberName("Model");
                    userAsBase132.SetIsLocalType();
                    type = userAsBase132;
                    break;

                case 133: //  global::DesktopClient.Agent.Library.ViewModels.NotificationDialogViewModel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase133 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.BaseLoginViewModel"));
                    userAsBase133.SetIsReturnTypeStub();
                    type = userAsBase133;
                    break;

                case 134: //  global::Microsoft.UI.Xaml.Controls.ItemsRepeater
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase134 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    userAsBase134.Activator = Activate_134_ItemsRepeater;
                    userAsBase134.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    userAsBase134.AddMemberName("ItemTemplate");
                    userAsBase134.AddMemberName("ItemsSource");
                    userAsBase134.AddMemberName("Layout");
                    userAsBase134.AddMemberName("Background");
                    userAsBase134.AddMemberName("HorizontalCacheLength");
                    userAsBase134.AddMemberName("ItemTransitionProvider");
                    userAsBase134.AddMemberName("ItemsSourceView");
                    userAsBase134.AddMemberName("VerticalCacheLength");
                    type = userAsBase134;
                    break;

                case 135: //  global::Microsoft.UI.Xaml.Controls.Layout
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase135 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase135.AddMemberName("IndexBasedLayoutOrientation");
                    type = userAsBase135;
                    break;

                case 136: //  global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase136 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase136.SetIsReturnTypeStub();
                    type = userAsBase136;
                    break;

                case 137: //  global::Microsoft.UI.Xaml.Controls.ItemsSourceView
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase137 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userAsBase137.SetIsReturnTypeStub();
                    type = userAsBase137;
                    break;

                case 138: //  global::Microsoft.UI.Xaml.Controls.StackLayout
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase138 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    userAsBase138.Activator = Activate_138_StackLayout;
                    userAsBase138.AddMemberName("Orientation");
                    userAsBase138.AddMemberName("Spacing");
                    type = userAsBase138;
                    break;

                case 139: //  global::Microsoft.UI.Xaml.Controls.VirtualizingLayout
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase139 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                    userAsBase139.Activator = Activate_139_VirtualizingLayout;
                    type = userAsBase139;
                    break;

                case 140:
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 141: //  global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase141 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userAsBase141.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                    userAsBase141.AddEnumValue("TopToBottom", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                    userAsBase141.AddEnumValue("LeftToRight", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                    type = userAsBase141;
                    break;

                case 142: //  global::DesktopClient.Agent.Win.UiWindows.UserInteractionContentTemplateSelector
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase142 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.DataTemplateSelector"));
                    userAsBase142.Activator = Activate_142_UserInteractionContentTemplateSelector;
                    userAsBase142.AddMemberName("ButtonFieldTemplate");
                    userAsBase142.AddMemberName("ListFieldItemTemplate");
                    userAsBase142.AddMemberName("ListFieldTemplate");
                    userAsBase142.AddMemberName("MultiSelectFieldTemplate");
                    userAsBase142.AddMemberName("TextFieldTemplate");
                    userAsBase142.SetIsLocalType();
                    type = userAsBase142;
                    break;

                case 143: //  global::Microsoft.UI.Xaml.DataTemplate
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 144: //  global::DesktopClient.Agent.Win.UiWindows.UserInteractionDialogWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase144 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase144.AddMemberName("QuestionResult");
                    userAsBase144.AddMemberName("ShowedJobDetails");
                    userAsBase144.SetIsLocalType();
                    type = userAsBase144;
                    break;

                case 145: //  global::DesktopClient.Agent.Library.Providers.UI.QuestionResult
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase145 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userAsBase145.AddEnumValue("Delete", global::DesktopClient.Agent.Library.Providers.UI.QuestionResult.Delete);
                    userAsBase145.AddEnumValue("Ok", global::DesktopClient.Agent.Library.Providers.UI.QuestionResult.Ok);
                    userAsBase145.AddEnumValue("UserLoggedOut", global::DesktopClient.Agent.Library.Providers.UI.QuestionResult.UserLoggedOut);
                    type = userAsBase145;
                    break;

                case 146: //  global::LabelWithProgressRing
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase146 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase146.Activator = Activate_146_LabelWithProgressRing;
                    userAsBase146.AddMemberName("ProgressRingVisibility");
                    userAsBase146.AddMemberName("Text");
                    userAsBase146.SetIsLocalType();
                    type = userAsBase146;
                    break;

                case 147: //  global::NotificationCopyButtonAction
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase147 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userAsBase147.Activator = Activate_147_NotificationCopyButtonAction;
                    userAsBase147.SetIsLocalType();
                    type = userAsBase147;
                    break;

                case 148: //  global::ExtendedItemsRepeater
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase148 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater"));
                    userAsBase148.Activator = Activate_148_ExtendedItemsRepeater;
                    userAsBase148.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    userAsBase148.AddMemberName("AlternateBackground");
                    userAsBase148.AddMemberName("AlternateForTag");
                    userAsBase148.SetIsLocalType();
                    type = userAsBase148;
                    break;

                case 149: //  global::Microsoft.UI.Xaml.Media.SolidColorBrush
                    type = new global::Microsoft.UI.Xaml.Markup.XamlSystemBaseType(typeName, userType);
                    break;
                case 150: //  global::DesktopClient.Agent.Win.UiWindows.UserProfileAndContextMenuWindow
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase150 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Win.UiWindows.BaseWindow"));
                    userAsBase150.AddMemberName("ContextMenuViewModel");
                    userAsBase150.AddMemberName("StateViewModel");
                    userAsBase150.AddMemberName("_iconImageSource");
                    userAsBase150.AddMemberName("IconImageSource");
                    userAsBase150.SetIsLocalType();
                    type = userAsBase150;
                    break;

                case 151: //  global::DesktopClient.Agent.Library.ViewModels.ContextMenuViewModel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase151 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    userAsBase151.SetIsReturnTypeStub();
                    type = userAsBase151;
                    break;

                case 152: //  global::DesktopClient.Agent.Library.ViewModels.StateViewModel
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase152 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("DesktopClient.Agent.Library.ViewModels.NotifyPropertyModel"));
                    userAsBase152.SetIsReturnTypeStub();
                    type = userAsBase152;
                    break;

                case 153: //  global::Microsoft.UI.Xaml.Controls.TreeViewNode
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase153 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userAsBase153.Activator = Activate_153_TreeViewNode;
                    userAsBase153.AddMemberName("Children");
                    userAsBase153.AddMemberName("Content");
                    userAsBase153.AddMemberName("Depth");
                    userAsBase153.AddMemberName("HasChildren");
                    userAsBase153.AddMemberName("HasUnrealizedChildren");
                    userAsBase153.AddMemberName("IsExpanded");
                    userAsBase153.AddMemberName("Parent");
                    userAsBase153.SetIsBindable();
                    type = userAsBase153;
                    break;

                case 154: //  global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>
                    global::Microsoft.UI.Xaml.Markup.XamlUserType userAsBase154 = new global::Microsoft.UI.Xaml.Markup.XamlUserType(this, typeName, userType, null);
                    userAsBase154.CollectionAdd = VectorAdd_154_IList;
                    userAsBase154.SetIsReturnTypeStub();
                    type = userAsBase154;
                    break;

            }
			return type;
		}
	}
}
