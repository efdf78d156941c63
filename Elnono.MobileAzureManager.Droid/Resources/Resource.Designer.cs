#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("Elnono.MobileAzureManager.Droid.Resource", IsApplication=true)]

namespace Elnono.MobileAzureManager.Droid
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int iconFont = 0x7f010000;
        }

        public partial class Drawable
        {
            public const int ic_launcher = 0x7f020000;
        }

        public partial class Layout
        {
            public const int AddSubscriptionView = 0x7f030000;
            public const int CloudServicesView = 0x7f030001;
            public const int EditEntryView = 0x7f030002;
            public const int FullscreenLoading = 0x7f030003;
            public const int GroupDetailsView = 0x7f030004;
            public const int OverviewView = 0x7f030005;
            public const int SelectVirtualMachinesView = 0x7f030006;
            public const int SubscriptionsView = 0x7f030007;
            public const int View_About = 0x7f030008;
            public const int VirtualMachineDetails_View = 0x7f030009;
            public const int VirtualMachineSelectableListView_CheckBox = 0x7f03000a;
            public const int WebSiteDetailsActivityView = 0x7f03000b;
            public const int WebSitesListActivityView = 0x7f03000c;
            public const int activity_main = 0x7f03000d;
            public const int disposervice_details = 0x7f03000e;
            public const int groupsView = 0x7f03000f;
            public const int listitem_deployment = 0x7f030010;
            public const int listitem_endpoint = 0x7f030011;
            public const int listitem_group = 0x7f030012;
            public const int listitem_group_header = 0x7f030013;
            public const int listitem_subscription = 0x7f030014;
            public const int listitem_subscription_usage = 0x7f030015;
            public const int listitem_text = 0x7f030016;
            public const int listitem_virtualmachine_selectable = 0x7f030017;
            public const int listitem_website = 0x7f030018;
            public const int listitem_website_group = 0x7f030019;
            public const int my_dialog_azure = 0x7f03001a;
            public const int my_dialog_pro_bought = 0x7f03001b;
            public const int my_dialog_pro_buying = 0x7f03001c;
            public const int my_dialog_trial_ended = 0x7f03001d;
            public const int my_dialog_trial_restarted = 0x7f03001e;
            public const int my_dialog_trial_started = 0x7f03001f;
            public const int virtual_machines = 0x7f030020;
        }

        public partial class Animation
        {
            public const int slide_in_from_left = 0x7f040000;
            public const int slide_in_from_right = 0x7f040001;
        }

        public partial class Color
        {
            public const int TileBackground = 0x7f050000;
            public const int TileGreen = 0x7f050001;
            public const int TileOrange = 0x7f050002;
            public const int TileRed = 0x7f050003;
            public const int accent = 0x7f050004;
            public const int complementary = 0x7f050005;
            public const int white = 0x7f050006;
            public const int xamBlue = 0x7f050007;
        }

        public partial class String
        {
            public const int AppName = 0x7f060000;
            public const int Cancel = 0x7f060001;
            public const int Cloud_Services = 0x7f060002;
            public const int Global_AppName = 0x7f060003;
            public const int GroupBy = 0x7f060004;
            public const int GroupsView_Title = 0x7f060005;
            public const int NavBar_Title_About = 0x7f060006;
            public const int NavigationMenuClosedDesc = 0x7f060007;
            public const int NavigationMenuOpenedDesc = 0x7f060008;
            public const int Select_VMs = 0x7f060009;
            public const int SortBy = 0x7f06000a;
            public const int SubscriptionsText = 0x7f06000b;
            public const int WebSiteDetails = 0x7f06000c;
            public const int WebSitesList = 0x7f06000d;
            public const int cloud_services_header = 0x7f06000e;
            public const int vms_groupBy = 0x7f06000f;
            public const int vms_title = 0x7f060010;
        }

        public partial class Style
        {
            public const int FullscreenLoadingIndicator = 0x7f070000;
            public const int MamTheme = 0x7f070001;
            public const int MyTransparentDialog = 0x7f070002;
            public const int Theme_Splash = 0x7f070003;
        }

        public partial class Menu
        {
            public const int GroupByTag_Toolbar = 0x7f080000;
            public const int GroupsView_Unselect = 0x7f080001;
            public const int SelectGroupMenu = 0x7f080002;
            public const int SelectVMsMenu = 0x7f080003;
            public const int SubscriptionsActionMenu = 0x7f080004;
            public const int SubscriptionsActivity = 0x7f080005;
            public const int VirtualMachineDetails_Menu = 0x7f080006;
            public const int actionbar_cloudservices = 0x7f080007;
            public const int actionbar_cloudservices_selection = 0x7f080008;
            public const int actions_groupView = 0x7f080009;
            public const int disservice_main_menu = 0x7f08000a;
            public const int edit_vms_menu = 0x7f08000b;
            public const int groupsView = 0x7f08000c;
            public const int main = 0x7f08000d;
            public const int virtual_machines_action_menu = 0x7f08000e;
            public const int virtual_machines_menu = 0x7f08000f;
            public const int webSiteDetailsMenu = 0x7f080010;
            public const int webSitesListMenu = 0x7f080011;
            public const int webSitesListWithSelectionMenu = 0x7f080012;
        }

        public partial class Id
        {
            public const int about_buy_pro = 0x7f090000;
            public const int about_cancel_voucher = 0x7f090001;
            public const int about_redeem_voucher = 0x7f090002;
            public const int about_restore_purchase = 0x7f090003;
            public const int about_show_voucher = 0x7f090004;
            public const int about_voucher_layout = 0x7f090005;
            public const int accept_button_newGroup = 0x7f090006;
            public const int action_add = 0x7f090007;
            public const int action_all = 0x7f090008;
            public const int action_cloudservices_delete = 0x7f090009;
            public const int action_cloudservices_edit = 0x7f09000a;
            public const int action_cloudservices_selectall = 0x7f09000b;
            public const int action_cloudservices_start = 0x7f09000c;
            public const int action_cloudservices_stop = 0x7f09000d;
            public const int action_delete_deployment = 0x7f09000e;
            public const int action_delete_menu = 0x7f09000f;
            public const int action_delete_vm = 0x7f090010;
            public const int action_edit = 0x7f090011;
            public const int action_edit_vms = 0x7f090012;
            public const int action_force_delete_vm = 0x7f090013;
            public const int action_remove = 0x7f090014;
            public const int action_removeVms = 0x7f090015;
            public const int action_select_all_vm = 0x7f090016;
            public const int action_selectAll = 0x7f090017;
            public const int action_start_vm = 0x7f090018;
            public const int action_startVm = 0x7f090019;
            public const int action_stop_vm = 0x7f09001a;
            public const int action_stopVm = 0x7f09001b;
            public const int addSubscriptionWebView = 0x7f09001c;
            public const int btnShowDetails = 0x7f09001d;
            public const int btnShowInstance = 0x7f09001e;
            public const int buttonSave = 0x7f09001f;
            public const int buy_pro = 0x7f090020;
            public const int cb_isSelected = 0x7f090021;
            public const int cloud_services_listview = 0x7f090022;
            public const int cloud_services_refresh = 0x7f090023;
            public const int DeleteVmAndDisks = 0x7f090024;
            public const int DeleteVmKeepDisk = 0x7f090025;
            public const int deployment_check = 0x7f090026;
            public const int deployment_cloud_service = 0x7f090027;
            public const int deployment_instances = 0x7f090028;
            public const int deployment_location = 0x7f090029;
            public const int deployment_name = 0x7f09002a;
            public const int deployment_price = 0x7f09002b;
            public const int deployment_slot = 0x7f09002c;
            public const int deployment_status = 0x7f09002d;
            public const int deployment_toggle = 0x7f09002e;
            public const int deployment_url = 0x7f09002f;
            public const int details_cloud_service = 0x7f090030;
            public const int details_instances = 0x7f090031;
            public const int details_location = 0x7f090032;
            public const int details_price = 0x7f090033;
            public const int details_slot = 0x7f090034;
            public const int details_start = 0x7f090035;
            public const int details_status = 0x7f090036;
            public const int details_stop = 0x7f090037;
            public const int details_url = 0x7f090038;
            public const int detailsLayout = 0x7f090039;
            public const int dialog_message = 0x7f09003a;
            public const int EditCustomFields = 0x7f09003b;
            public const int EditText = 0x7f09003c;
            public const int editTextNewGroup = 0x7f09003d;
            public const int editTextValue = 0x7f09003e;
            public const int EnabledHostNamesList = 0x7f09003f;
            public const int endpoint_local_port = 0x7f090040;
            public const int endpoint_name = 0x7f090041;
            public const int endpoint_port = 0x7f090042;
            public const int endpoint_protocol = 0x7f090043;
            public const int EndpointsListView = 0x7f090044;
            public const int fullscreenLoadingProgress = 0x7f090045;
            public const int Group = 0x7f090046;
            public const int group_count = 0x7f090047;
            public const int group_details_price = 0x7f090048;
            public const int group_details_running = 0x7f090049;
            public const int group_details_status = 0x7f09004b;
            public const int group_details_toggle = 0x7f091402;
            public const int group_header_name = 0x7f09004d;
            public const int group_header_price = 0x7f09004e;
            public const int group_key = 0x7f09004f;
            public const int group_name = 0x7f090050;
            public const int group_price = 0x7f090051;
            public const int group_running = 0x7f090052;
            public const int group_status = 0x7f090053;
            public const int group_toggle = 0x7f090054;
            public const int groupsListview = 0x7f090055;
            public const int instancesLayout = 0x7f090056;
            public const int left_drawer = 0x7f090057;
            public const int lv_virtualMachines = 0x7f090058;
            public const int lvInstances = 0x7f090059;
            public const int lvVirtualIPs = 0x7f09005a;
            public const int materialToolbar = 0x7f09005b;
            public const int menu_accept = 0x7f09005c;
            public const int menu_action_delete = 0x7f09005d;
            public const int menu_action_selectAll = 0x7f09005e;
            public const int menu_action_start = 0x7f09005f;
            public const int menu_action_stop = 0x7f090060;
            public const int menu_addGroup = 0x7f090061;
            public const int menu_hideGroupedVMs = 0x7f090062;
            public const int menu_select = 0x7f090063;
            public const int menu_selectAll = 0x7f090064;
            public const int menu_selectGroupedBy = 0x7f090065;
            public const int menu_showGroupedVMs = 0x7f090066;
            public const int miDelete = 0x7f090067;
            public const int miEdit = 0x7f090068;
            public const int miSelectAll = 0x7f090069;
            public const int miSort = 0x7f09006a;
            public const int miStart = 0x7f09006b;
            public const int miStop = 0x7f09006c;
            public const int nav_about = 0x7f09006d;
            public const int nav_add_subscription = 0x7f09006e;
            public const int nav_cloud_services = 0x7f09006f;
            public const int nav_groups = 0x7f090070;
            public const int nav_subscriptions = 0x7f090071;
            public const int nav_virtual_machines = 0x7f090072;
            public const int nav_web_apps = 0x7f090073;
            public const int noConnectionLayout = 0x7f090074;
            public const int noConnectionRetryButton = 0x7f090075;
            public const int noConnectionText = 0x7f090076;
            public const int noItemsContainer = 0x7f090077;
            public const int noItemsText = 0x7f090078;
            public const int noSubscriptionAddButton = 0x7f090079;
            public const int noSubscriptionLayout = 0x7f09007a;
            public const int noSubscriptionText = 0x7f09007b;
            public const int numberOfCloudServices = 0x7f09007c;
            public const int ok = 0x7f09007d;
            public const int refreshButton = 0x7f09007e;
            public const int Select_VirtualMachine_ListItem_CheckMarkView = 0x7f09007f;
            public const int Select_VirtualMachine_ListItem_RadioMarkView = 0x7f090080;
            public const int selectGroupList = 0x7f090081;
            public const int selectVirtualMachinesList = 0x7f090082;
            public const int SideBarMainLayout = 0x7f090083;
            public const int splashProgress = 0x7f090084;
            public const int splashText = 0x7f090085;
            public const int subList = 0x7f090086;
            public const int subscription_admin = 0x7f090087;
            public const int subscription_check = 0x7f090088;
            public const int subscription_groups_header = 0x7f090089;
            public const int subscription_id = 0x7f09008a;
            public const int subscription_locked = 0x7f09008b;
            public const int subscription_name = 0x7f09008c;
            public const int subscription_status = 0x7f09008d;
            public const int subscriptionGroupsList = 0x7f09008e;
            public const int subscriptions_add = 0x7f09008f;
            public const int subscriptions_refresh = 0x7f090090;
            public const int swipeContainer = 0x7f090091;
            public const int tbDetails_add = 0x7f090092;
            public const int tbDetails_remove = 0x7f090093;
            public const int tbDetails_selectionMode = 0x7f090094;
            public const int text_value = 0x7f090095;
            public const int tv_Name = 0x7f090096;
            public const int usage_cores_current = 0x7f090097;
            public const int usage_cores_max = 0x7f090098;
            public const int usage_name = 0x7f090099;
            public const int usage_services_current = 0x7f09009a;
            public const int usage_services_max = 0x7f09009b;
            public const int usage_storage_current = 0x7f09009c;
            public const int usage_storage_max = 0x7f09009d;
            public const int usageLayout = 0x7f09009e;
            public const int View_About_ContactSupportTextView = 0x7f09009f;
            public const int View_About_EditTitleEditText = 0x7f0900a0;
            public const int View_About_OpenImprintTextView = 0x7f0900a1;
            public const int View_About_OpenPrivacyTextView = 0x7f0900a2;
            public const int View_About_RateAppTextView = 0x7f0900a3;
            public const int View_About_SendFeedbackTextView = 0x7f0900a4;
            public const int View_About_SendLogTextView = 0x7f0900a5;
            public const int View_About_ToggleAnalyticTrackingCheckBox = 0x7f0900a6;
            public const int View_About_VersionInfoTextView = 0x7f0900a7;
            public const int View_About_VoucherCodeEditText = 0x7f0900a8;
            public const int virtualMachines = 0x7f0900a9;
            public const int vm_cloud_service = 0x7f0900aa;
            public const int vm_details_cloud_service = 0x7f0900ab;
            public const int vm_details_group = 0x7f0900ac;
            public const int vm_details_host_name = 0x7f0900ad;
            public const int vm_details_location = 0x7f0900ae;
            public const int vm_details_price = 0x7f0900af;
            public const int vm_details_public_ip = 0x7f0900b0;
            public const int vm_details_size = 0x7f0900b1;
            public const int vm_details_status = 0x7f0900b2;
            public const int vm_price = 0x7f0900b3;
            public const int vm_size = 0x7f091401;
            public const int vm_status = 0x7f0900b4;
            public const int vm_toggle = 0x7f0900b5;
            public const int vms_action_delete = 0x7f0900b6;
            public const int vms_action_delete_menu = 0x7f0900b7;
            public const int vms_action_delete_with_data = 0x7f0900b8;
            public const int vms_action_edit = 0x7f0900b9;
            public const int vms_action_select_all = 0x7f0900ba;
            public const int vms_action_set_grouping = 0x7f0900bb;
            public const int vms_action_start = 0x7f0900bc;
            public const int vms_action_stop = 0x7f0900bd;
            public const int vms_grouped_by = 0x7f0900be;
            public const int vms_refresh = 0x7f0900bf;
            public const int website_check = 0x7f0900c0;
            public const int website_delete = 0x7f091501;
            public const int website_details_location = 0x7f0900c1;
            public const int website_details_name = 0x7f0900c2;
            public const int website_details_refresh = 0x7f0900c3;
            public const int website_details_sku = 0x7f0900c4;
            public const int website_details_start = 0x7f0900c5;
            public const int website_details_status = 0x7f0900c6;
            public const int website_details_stop = 0x7f0900c7;
            public const int website_details_toggle = 0x7f091502;
            public const int website_group_title = 0x7f0900c8;
            public const int website_hostnames = 0x7f091503;
            public const int website_location = 0x7f0900c9;
            public const int website_name = 0x7f0900ca;
            public const int website_status = 0x7f0900cb;
            public const int website_toggle = 0x7f091504;
            public const int webSiteListView = 0x7f0900cc;
        }

        public partial class Styleable
        {
            public static int[] CustomFonts = new int[] { 0x7f010000 };
            public const int CustomFonts_iconFont = 0;
        }
    }
}
