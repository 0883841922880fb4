/*
 * Holds the app's analytics event names as public string constants, in the form that the remarks
 * on IAnalytics.TrackEvent ask for: every value is lowercase letters and underscores, none is
 * longer than 39 characters, and no two constants share a value. Values starting with sewing_,
 * settings_, crafting_ or quilting_ are grouped by that prefix; the rest carry no area prefix.
 * Because these are const, other assemblies copy the values in at build time, so an edited value
 * reaches them only after they are rebuilt.
 */
using System;

namespace quasaBex.App.Shared.Services
{
    // Using pascal case with underscore.
    public static class AnalyticsEvent
    {
        /// <summary>
        /// Constant names and values do not always match word for word: NewUserRemove maps to
        /// sewing_new_user_remove, and MachineDetailViewed maps to a value without the sewing_
        /// prefix, so search by value when tracing a recorded event.
        /// </summary>
        public const string AccessoryViewed = "sewing_accessories_item_viewed";
        public const string AddMachine = "sewing_machine_added";
        public const string AddPaymentInfo = "add_payment_info";
        public const string DeleteMachine = "sewing_machine_deleted";
        public const string FabricSelection = "sewing_learning_center_sewing_fabric";
        public const string HomeNavigation = "home_navigation";
        public const string LanguageChanged = "settings_lang_preference_lang_selected";
        public const string Logout = "logout";
        public const string LoginFailed = "login_failed";
        public const string MachineSwitched = "sewing_machine_switched";
        public const string MachineSearched = "sewing_machine_searched";
        public const string MachineDetailViewed = "machine_detail_viewed";
        public const string NewUserRemove = "sewing_new_user_remove";
        /// <summary>
        /// PageView and ScreenView are separate events with distinct values, so choosing one or the
        /// other changes which name is recorded.
        /// </summary>
        public const string PageView = "page_view";
        public const string PartViewed = "sewing_parts_item_viewed";
        public const string PartsTabSwitched = "sewing_parts_tab_clicked";
        public const string ScreenView = "screen_view";
        public const string Search = "search";
        public const string SelectContent = "select_content";
        public const string SelectItem = "select_item";
        public const string SelectPromotion = "select_promotion";
        public const string SessionDuration = "session_duration";
        public const string TechniqueSelection = "sewing_learning_center_sewing_technique";
        public const string TipsSearch = "tips_search";
        /// <summary>
        /// The lowercase "and" in TipsandTricksItemViewed is part of the identifier, so references
        /// must spell it exactly this way.
        /// </summary>
        public const string TipsandTricksItemViewed = "sewing_tips_and_tricks_item_viewed";
        public const string UnitSelected = "settings_app_settings_unit_selected";
        /// <summary>
        /// Obsolete members still compile to their string, but each use raises a compiler warning
        /// with the message "deprecated"; the same holds for PurchaseRefund, PresentOffer,
        /// CheckoutProgress and EcommercePurchase.
        /// </summary>
        [Obsolete("deprecated")] public const string SetCheckoutOption = "set_checkout_option";
        public const string Share = "share";
        public const string SignUp = "sign_up";
        public const string StitchViewed = "sewing_stitches_item_viewed";
        public const string SpendVirtualCurrency = "spend_virtual_currency";
        public const string TutorialBegin = "tutorial_begin";
        public const string TutorialComplete = "tutorial_complete";
        public const string UnlockAchievement = "unlock_achievement";
        public const string ViewCart = "view_cart";
        public const string ViewItem = "view_item";
        public const string ViewItemList = "view_item_list";
        public const string ViewPromotion = "view_promotion";
        public const string ViewSearchResults = "view_search_results";
        /// <summary>
        /// Refund is the unmarked refund event; PurchaseRefund below carries the Obsolete mark.
        /// </summary>
        public const string Refund = "refund";
        [Obsolete("deprecated")] public const string PurchaseRefund = "purchase_refund";
        public const string RemoveFromCart = "remove_from_cart";
        [Obsolete("deprecated")] public const string PresentOffer = "present_offer";
        public const string AddShippingInfo = "add_shipping_info";
        public const string AddToCart = "add_to_cart";
        public const string AddToWishlist = "add_to_wishlist";
        public const string AdImpression = "ad_impression";
        public const string AppOpen = "app_open";
        public const string BeginCheckout = "begin_checkout";
        public const string CampaignDetails = "campaign_details";
        /// <summary>
        /// Purchase is the unmarked purchase event, next to the obsolete EcommercePurchase.
        /// </summary>
        public const string Purchase = "purchase";
        public const string EarnVirtualCurrency = "earn_virtual_currency";
        [Obsolete("deprecated")] public const string CheckoutProgress = "checkout_progress";
        public const string GenerateLead = "generate_lead";
        public const string JoinGroup = "join_group";
        public const string LevelEnd = "level_end";
        public const string LevelStart = "level_start";
        public const string LevelUp = "level_up";
        public const string Login = "login";
        public const string PostScore = "post_score";
        [Obsolete("deprecated")] public const string EcommercePurchase = "ecommerce_purchase";
        public const string CraftingOpen = "crafting_open";
        public const string CraftingHomeVaultOpen = "crafting_home_vault_open";
        public const string CraftingHomeLibraryOpen = "crafting_home_library_open";
        public const string CraftingHomeFromDeviceOpen = "crafting_home_from_device_open";
        public const string CraftingHomeRecentOpen = "crafting_home_recent_open";
        /// <summary>
        /// This constant is named in snake_case, identical to its value, unlike its neighbours, so
        /// callers must write AnalyticsEvent.crafting_canvas_size.
        /// </summary>
        public const string crafting_canvas_size = "crafting_canvas_size";
        public const string CraftingCanvasVaultOpen = "crafting_canvas_vault_open";
        public const string CraftingCanvasLibraryOpen = "crafting_canvas_library_open";
        public const string CraftingCanvasFromDeviceOpen = "crafting_canvas_from_device_open";
        public const string CraftingSendProject = "crafting_send_project";
        /// <summary>
        /// Quilting constant names drop words that their values carry, such as home_ in
        /// QuiltingFromDeviceOpen.
        /// </summary>
        public const string QuiltingFromDeviceOpen = "quilting_home_from_device_open";
        public const string QuiltingRecentQuiltOpen = "quilting_home_recent_quilt_open";
        public const string QuiltingSampleQuiltOpen = "quilting_sample_quilt_open";
        public const string QuiltingPresetQuiltOpen = "quilting_preset_quilt_open";
        public const string QuiltingFabricStashModalOpen = "quilting_fabricstash_modal_open";
        public const string QuiltingBlockDesignModalOpen = "quilting_blockdesign_modal_open";
        /// <summary>
        /// QuiltingProjectOverviewOpen records quilting_outputtab_quiltoverview_open, and
        /// QuiltingOverviewInstructionOpen records quilting_instruction_open, so dashboards show
        /// names that differ from the constants.
        /// </summary>
        public const string QuiltingProjectOverviewOpen = "quilting_outputtab_quiltoverview_open";
        public const string QuiltingAssemblyInstructionOpen = "quilting_assemblyinstruction_open";
        public const string QuiltingBlockInstructionOpen = "quilting_blockinstruction_open";
        public const string QuiltingPrintInstructionOpen = "quilting_printinstruction_open";
        public const string QuiltingOverviewInstructionOpen = "quilting_instruction_open";
        public const string QuiltingOverviewQuiltMapOpen = "quilting_quiltmap_open";
        public const string QuiltingOverviewYardageOpen = "quilting_yardage_open";
        /// <summary>
        /// Each of these three print events pairs with the instruction-open event of the same kind,
        /// adding _print before _open.
        /// </summary>
        public const string QuiltingAssemblyInstructionPrintOpen = "quilting_assemblyinstruction_print_open";
        public const string QuiltingBlockInstructionPrintOpen = "quilting_blockinstruction_print_open";
        public const string QuiltingPrintInstructionPrintOpen = "quilting_printinstruction_print_open";
        public const string QuiltingSendToCraftingOverviewOpen = "quilting_sendtocrafting_overview_open";
        public const string QuiltingSendToCraftingPreviewOpen = "quilting_sendtocrafting_preview_open";
        public const string QuiltingSendButtonCraftProjectOpen = "quilting_sendbutton_craftproject_open";

    }
}
