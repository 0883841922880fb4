using System.Linq;

namespace quasaBex.App.Shared.Services;

/// <summary>
/// Request parameters for logging Google Analytics events
/// </summary>
public class AnalyticsParameter
{
    /// <summary>
    /// Creates a new analytics parameter class 
    /// </summary>
    public AnalyticsParameter()
    {
    }

	/// <summary>
	/// The ID of the unlocked achievement.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Unlock_achievement"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string AchievementId = "achievement_id";

	/// <summary>
	/// The ID of the promotion.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Select_promotion"/>, <see cref="EventName.Select_item"/>, <see cref="EventName.View_promotion"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Purchase"/>, and <see cref="EventName.ViewPromotion"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string PromotionId = "promotion_id";

	/// <summary>
	/// The monetary value of the event.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, or <see cref="EventName.Ad_impression"/>.</para>	/// <para>Format: float</para>	/// </summary>
    public const string Price = "price";

	/// <summary>
	/// The Reference of the payment being made.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string PaymentType = "payment_type";

	/// <summary>
	/// The departure location of a trip, stored as a string.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string Origin = "origin";

	/// <summary>
	/// The number of rooms that are being booked.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>.</para>	/// <para>Format: long</para>	/// </summary>
    public const string NumberOfRooms = "number_of_rooms";

	/// <summary>
	/// The number of passengers traveling in the associated transaction.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>.</para>	/// <para>Format: long</para>	/// </summary>
    public const string NumberOfPassengers = "number_of_passengers";

	/// <summary>
	/// The name of the promotion.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Select_promotion"/>, <see cref="EventName.Select_item"/>, <see cref="EventName.View_promotion"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Purchase"/>, and <see cref="EventName.ViewPromotion"/>.</para>
	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string PromotionName = "promotion_name";

	/// <summary>
	/// The number hotel nights that are being booked.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>.</para>	/// <para>Format: long</para>	/// </summary>
    public const string NumberOfNights = "number_of_nights";

	/// <summary>
	/// The notification or marketing medium through which the acquisition occurred, e.g. ‘organic’, ‘cpc’, ‘banner’, ‘display’.
	/// <para>To make full use of all source, medium and campaign features, you must include both manual=1 and cvosrc as part of your URL.</para>
	/// 
	/// <para>Recommended, if using <see cref="EventName.First_Open"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string Medium = "medium";

	/// <summary>
	/// The geographic or physical location where the event took place, such as a store location or venue location.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Purchase"/>, <see cref="EventName.FurthestPage"/>, and <see cref="EventName.Refund"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string LocationId = "location_id";

	/// <summary>
	/// The city, metro, or region of the user. 
	/// 
	/// <para>Recommended, if using <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Purchase"/>, or <see cref="EventName.Refund"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string Location = "location";

	/// <summary>
	/// The name of a level in a game.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Level_up"/>, <see cref="EventName.Level_start"/>, and <see cref="EventName.Level_end"/>.</para>
	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string LevelName = "level_name";

	/// <summary>
	/// The level associated with the event.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Level_up"/>, <see cref="EventName.Level_start"/>, <see cref="EventName.Level_end"/>, and <see cref="EventName.Post_Score"/>.</para>	/// <para>Format: long</para>	/// </summary>
    public const string Level = "level";

	/// <summary>
	/// The item variant or unique code or description for additional item details/options.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, and <see cref="EventName.Purchase"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string ItemVariant = "item_variant";

	/// <summary>
	/// The sign up method.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Sign_in"/>, <see cref="EventName.Sign_up"/>, and <see cref="EventName.Submit_form"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string Method = "method";

	/// <summary>
	/// The location ID of the item.
	/// 
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    [System.Obsolete("deprecated")]
    public const string ItemLocationId = "item_location_id";

	/// <summary>
	/// The quantity of the item being sold.
	/// 
	/// <para>Recommended, if using <see cref="EventName.AddPaymentInfo"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, and <see cref="EventName.ViewCart"/></para>	/// <para>Format: long</para>	/// </summary>
    public const string Quantity = "quantity";

	/// <summary>
	/// The screen class override in Analytics. Use with <see cref="EventName.Screen_view"/> to specify the associated screen class that should be logged in place of the default automatically-collected value.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Screen_view"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string ScreenClass = "screen_class";

	/// <summary>
	/// The virtual currency type.
	/// 
	/// <para>Recommended, if using <see cref="EventName.EarnCurrency"/>, and <see cref="EventName.SpendCurrency"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string VirtualCurrencyName = "virtual_currency_name";

	/// <summary>
	/// Numeric value associated with the event.
	/// 
	/// <para>Recommended, if using <see cref="EventName.AddPaymentInfo"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.EarnCurrency"/>, <see cref="EventName.GenerateLead"/>, <see cref="EventName.JoinGroup"/>, <see cref="EventName.Login"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.SpendCurrency"/>, <see cref="EventName.TutorialComplete"/>, <see cref="EventName.ViewCart"/>, and <see cref="EventName.Search"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string Value = "value";

	/// <summary>
	/// The travel class associated with the transaction.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string TravelClass = "travel_class";

	/// <summary>
	/// A unique identifier for a transaction. This parameter is required for the <see cref="EventName.Purchase"/> and <see cref="EventName.EcommercePurchase"/> event.
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.RT_Transaction"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.EcommercePurchase"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string TransactionId = "transaction_id";

	/// <summary>
	/// The campaign term, such as the keywords of a paid search.
	/// 
	/// <para>Recommended, if using <see cref="EventName.First_Open"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string Term = "term";

	/// <summary>
	/// Tax cost of the received item(s).
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Purchase"/>, and <see cref="EventName.Refund"/>.</para>	/// <para>Format: float</para>	/// </summary>
    public const string Tax = "tax";

	/// <summary>
	/// The score associated with the event.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Post_Score"/>.</para>	/// <para>Format: long</para>	/// </summary>
    public const string Score = "score";

	/// <summary>
	/// If the SSO process was successful. 1 for true, 0 for false.
	/// 
	/// <para>Recommended, if using <see cref="EventName.SsoComplete"/>.</para>	/// <para>Format: long</para>	/// </summary>
    public const string Success = "success";

	/// <summary>
	/// The marketing source, e.g. ‘google’, ‘newsletter’.
	/// <para>To make full use of all source, medium and campaign features, you must include both manual=1 and cvosrc as part of your URL.</para>
	/// 
	/// <para>Recommended, if using <see cref="EventName.First_Open"/>.</para>
	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string Source = "source";

	/// <summary>
	/// The sign up method.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Sign_in"/>, <see cref="EventName.Sign_up"/>, and <see cref="EventName.Submit_form"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    [System.Obsolete("deprecated")]
    public const string SignUpMethod = "sign_up_method";

	/// <summary>
	/// The shipping tier (for example, ‘Ground’, ‘Air’, ’Next-day’) selected for delivery of the purchased item.
	/// <para>Recommended, if using <see cref="EventName.Add_shipping_info"/>, <see cref="EventName.Begin_checkout"/>, and <see cref="EventName.Purchase"/>.</para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string ShippingTier = "shipping_tier";

	/// <summary>
	/// Shipping cost associated with a transaction.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Add_shipping_info"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, and <see cref="EventName.Refund"/>.</para>	/// <para>Format: float</para>	/// </summary>
    public const string Shipping = "shipping";

	/// <summary>
	/// Search keywords used to find a category or item.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Search"/> and <see cref="EventName.ViewSearchResults"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string SearchTerm = "search_term";

	/// <summary>
	/// The screen name override in Analytics. Use with <see cref="EventName.Screen_view"/> to specify the associated screen name that should be logged in place of the default automatically-collected value.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Screen_view"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string ScreenName = "screen_name";

	/// <summary>
	/// String parameter used to log the start date of a booked trip.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string StartDate = "start_date";

	/// <summary>
	/// The name of a product list associated with the event. Consider an event_name like view_item_list to disambiguate.
	/// 
	/// <para>Recommended, if using <see cref="EventName.ViewItemList"/>, <see cref="EventName.SelectItem"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: string (n characters)</para>
	/// </summary>
    public const string ItemListName = "item_list_name";

	/// <summary>
	/// The name of the item.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// 
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string ItemName = "item_name";

	/// <summary>
	/// The name of a product list associated with the event. Consider an event_name like view_item_list to disambiguate.
	/// 
	/// <para>Recommended, if using <see cref="EventName.ViewItemList"/>, <see cref="EventName.SelectItem"/>, and <see cref="EventName.Search"/>.</para>
	/// <para> Format: string (n characters)</para>
	/// </summary>
    [System.Obsolete("deprecated")]
    public const string ItemList = "item_list";

	/// <summary>
	/// Custom parameter 1.
	/// 
	/// <para>Recommended, if using <see cref="EventName.First_Open"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string Cp1 = "cp1";

	/// <summary>
	/// Coupon code for a purchasable item.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, and <see cref="EventName.Refund"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string Coupon = "coupon";
	
	/// <summary>
	/// Type of selection from a predefined list
	/// 
	/// <para>Recommended, if using  <see cref="EventName.Select_content"/></para>
	/// 
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string ContentType = "content_type";
	
	/// <summary>
	/// Identifies a selection.
	/// 
	/// <para>Recommended, if using  <see cref="EventName.Select_content"/></para>
	/// 
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string Content = "content";

	/// <summary>
	/// A predefined ordinal value corresponding to a specific step in the checkout process. 
	/// 
	/// <para></para>
	/// <para>Recommended, if using <see cref="EventName.Add_shipping_info"/> and <see cref="EventName.AddPaymentInfo"/></para>
	/// <para>Format: long</para>	/// </summary>
    [System.Obsolete("deprecated")]
    public const string CheckoutStep = "checkout_step";


	/// <summary>
	/// Allows you to assign a short description of the currently selected checkout_step.
	/// 
	/// <para></para>
	/// <para>Recommended, if using <see cref="EventName.Add_shipping_info"/> and <see cref="EventName.AddPaymentInfo"/></para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    [System.Obsolete("deprecated")]
    public const string CheckoutOption = "checkout_option";

	/// <summary>
	/// The ID of a product list associated with the event. Consider an event name like view_item_list to disambiguate.
	/// 
	/// <para>Recommended, if using <see cref="EventName.ViewItemList"/>, <see cref="EventName.SelectItem"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: string (n characters)</para>
	/// </summary>
    public const string ItemListId = "item_list_id";

	/// <summary>
	/// Used in games that support selecting or customizing game characters.
	/// Format: string (100 characters)
	/// </summary>
    public const string Character = "character";

	/// <summary>
	/// The store or affiliation from which this transaction occurred.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.RT_Transaction"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, and <see cref="EventName.EcommercePurchase"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string Affiliation = "affiliation";

	/// <summary>
	/// The name of the adunit that was hit.
	/// 
	/// <para></para>
	/// <para>Recommended, if using <see cref="EventName.Ad_impression"/></para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string AdUnitName = "ad_unit_name";

	/// <summary>
	/// The ad source name (AdMob, AppLovin, Facebook, etc.).
	/// 
	/// <para></para>
	/// <para>Recommended, if using <see cref="EventName.Ad_impression"/></para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string AdSource = "ad_source";

	/// <summary>
	/// The ad platform that was used to serve the ad.
	/// 
	/// <para></para>
	/// <para>Recommended, if using <see cref="EventName.Ad_impression"/></para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string AdPlatform = "ad_platform";

	/// <summary>
	/// The ad format (Banner, Interstitial, Rewarded, Native, and so on) of the displayed ad.
	/// 
	/// <para></para>
	/// <para>Recommended, if using <see cref="EventName.Ad_impression"/></para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string AdFormat = "ad_format";

	/// <summary>
	/// ID of the click across manually tagging ad URLs and GCLID.
	/// 
	/// <para>Recommended, if using <see cref="EventName.First_Open"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string Aclid = "aclid";

	/// <summary>
	/// The individual campaign name, slogan, promo code, etc. for a product.
	/// 
	/// <para>Recommended, if using <see cref="EventName.First_Open"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string Campaign = "campaign";

	/// <summary>
	/// The name of the clicked element.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Select_promotion"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string CreativeSlot = "creative_slot";

	/// <summary>
	/// The name of the promotional creative.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Select_promotion"/>, <see cref="EventName.View_promotion"/>, and <see cref="EventName.ViewPromotion"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string CreativeName = "creative_name";

	/// <summary>
	/// URL or location where the event took place.
	/// 
	/// <para>Recommended, use in conjunction with <see cref="EventName.Purchase"/>, <see cref="EventName.FurthestPage"/>, and <see cref="EventName.Refund"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string Destination = "destination";

	/// <summary>
	/// The ID of the item.
	/// 
	/// <para>Recommended, if using <see cref="EventName.ViewItemList"/>, <see cref="EventName.View_item"/>, and <see cref="EventName.SelectItem"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string ItemId = "item_id";

	/// <summary>
	/// Item category 5.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string ItemCategory5 = "item_category5";

	/// <summary>
	/// Item category 4.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string ItemCategory4 = "item_category4";

	/// <summary>
	/// Item category 3.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string ItemCategory3 = "item_category3";

	/// <summary>
	/// Currency of the price of the item.
	/// 
	/// <para>Required, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Begin_checkout"/>, and <see cref="EventName.Purchase"/>.</para>
	/// <para>Recommended, if using <see cref="EventName.Refund"/>.</para>	/// <para>Format: string (100 characters)</para>	/// </summary>
    public const string Currency = "currency";

	/// <summary>
	/// Item category (context-specific).
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string ItemCategory = "item_category";

	/// <summary>
	/// Item brand / vendor
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string ItemBrand = "item_brand";

	/// <summary>
	/// Item category 2.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: string (100 characters)</para>
	/// </summary>
    public const string ItemCategory2 = "item_category2";

	/// <summary>
	/// Item index in a collection event parameter. Permits event-scoped indexing.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// <para> Format: int</para>
	/// </summary>
    public const string Index = "index";

	/// <summary>
	/// The group ID associated with the event.
	/// 
	/// <para>Recommended, if using <see cref="EventName.JoinGroup"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string GroupId = "group_id";

	/// <summary>
	/// The flight number associated with the event.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string FlightNumber = "flight_number";

	/// <summary>
	/// Server-set parameter telling Runtime SDK to start thinking the session is still active.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Screen_view"/> and <see cref="EventName.SessionStart"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string ExtendSession = "extend_session";

	/// <summary>
	/// String parameter used to log the end date of a booked trip.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>.</para>
	/// <para>Format: string (100 characters)</para>
	/// </summary>
    public const string EndDate = "end_date";

	/// <summary>
	/// The monetary discount value associated with a purchase.
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Purchase"/>, and <see cref="EventName.Refund"/>.</para>	/// <para>Format: float</para>	/// </summary>
    public const string Discount = "discount";

	/// <summary>
	/// The list of items associated with the event. Event-specific item objects parameters may be included.
	/// 
	/// <para>Item parameters that are constant across all Items (e.g.,item_list_name) can be specified at the event-level, or included on a per-Item basis.</para>
	/// 
	/// <para>Must include the item_name or item_id item parameter at both event-level and item-level.</para>
	/// 
	/// <para>Recommended, if using <see cref="EventName.Book_Appointment"/>, <see cref="EventName.Add_to_cart"/>, <see cref="EventName.RemoveFromCart"/>, <see cref="EventName.Add_to_wishlist"/>, <see cref="EventName.Begin_checkout"/>, <see cref="EventName.Purchase"/>, <see cref="EventName.Refund"/>, <see cref="EventName.View_item"/>, <see cref="EventName.ViewItemList"/>, <see cref="EventName.Search"/>, and <see cref="EventName.AssistedSearch"/>.</para>
	/// 
	/// <para>Required, if using <see cref="EventName.SelectItem"/>.</para>
	/// 
	/// <para>Format: Item object array</para>
	/// </summary>
    public const string Items = "items";
}
