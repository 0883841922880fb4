/*
 * Builds a ProductList of care reminders and shop links in one of two ways: by downloading a JSON
 * file over HTTP, or by parsing JSON text held inside the class. Either way, the text goes to
 * Newtonsoft.Json and is deserialized into the model types imported here. The class has no fields,
 * so calls share no state and need no particular order. Each method creates its own HttpClient and
 * ignores the url it is given. The download replaces that argument with a fixed address, and the
 * embedded path never reads it.
 */
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Offers two independent ways to obtain the same ProductList shape: from the online file, or from
/// the copy embedded below. Neither method calls the other, so choosing between them, or falling
/// back from one to the other, is up to the caller. Both methods report any failure as a null
/// result instead of throwing, so every caller must check for null before using the list.
/// </summary>
public class ProductUpsellJSONService : IProductUpsellJSONService
{
	/// <summary>
	/// Asynchronously retrieves product details from a fixed URL
	/// and deserializes them into a ProductList object.
	/// </summary>
	/// <param name="url">Not used; the fixed URL is always used.</param>
	/// <returns>A task that represents the asynchronous operation,
	/// with the result being a ProductList object.</returns>
	public async Task<ProductList> GetProductDetailsAsync(string url = null)
	{
		// The client lives only for this call. The response body is read to a string before the
		// using block ends, so disposing the client cannot cut off a read in progress. No timeout
		// is set, so the HttpClient default of 100 seconds applies. A timeout surfaces as a
		// TaskCanceledException, which the catch below turns into a null result.
		using (HttpClient client = new HttpClient())
		{
			// Every failure in the fetch ends in the same catch. This covers DNS or connection
			// errors, a timeout, a non-success status from EnsureSuccessStatusCode
			// (HttpRequestException), and malformed JSON (JsonReaderException or
			// JsonSerializationException). None of these reach the caller as an exception.
			try
			{
				// The file fetched here is deserialized into ProductList exactly as the embedded
				// copy is. It has to follow the same key names and nesting as that copy for both
				// sources to produce equivalent lists.
				url = quasaBex.App.Shared.Utility.ServerAddress.Apply("https://productupsell-cdn.example/ProductList.json");

				// Send a GET request
				HttpResponseMessage response = await client.GetAsync(url);

				// Ensure the request was successful
				response.EnsureSuccessStatusCode();

				// Read the response body
				string responseBody = await response.Content.ReadAsStringAsync();

				// Deserialize the JSON into a ProductList object
				ProductList products = Newtonsoft.Json.JsonConvert.DeserializeObject<ProductList>(responseBody); // Requires Newtonsoft.Json
				// Newtonsoft.Json ignores unknown keys by default and leaves missing ones at their
				// default values, so a partly matching file still yields a ProductList. A body
				// that is the JSON literal null deserializes to null without an exception. In that
				// case the caller gets null even though nothing was written to the console.
				return products;

			}
			catch (Exception e)
			{
				// Only the top-level message is written. The exception type, the stack trace and
				// any inner exception message are not.
				Console.WriteLine("An error occurred: " + e.Message);
				// A null result looks the same whether the network, the status code or the JSON
				// was at fault. Only the console line tells them apart.
				return null;
			}
		}
	}

	/// <summary>
	/// Asynchronously retrieves product details directly from a JSON string.
	/// </summary>
	/// <param name="url">Not used.</param>
	/// <returns>A task that represents the asynchronous operation,
	/// with the result being a ProductList object.</returns>
	public async Task<ProductList> GetProductDetailsDirectFromJsonAsync(string url = null)
	{
		// This method contains no await, so all of its work, including the parse, runs on the
		// caller's thread before the task is handed back. The returned task is therefore already
		// complete. Any exception is caught below rather than stored in the task, so awaiting it
		// never throws. The result depends only on the text that follows and never on the url
		// argument.
		using(HttpClient client = new HttpClient())
		{
			// Since the input never changes, an exception here can only come from a mismatch
			// between this text and the ProductList model, not from anything at run time.
			try
			{ 
				// The text is a C# verbatim string, so every double quote in the JSON is written
				// twice. A sequence like \n inside Body stays as a backslash and an n in the C#
				// string. The JSON parser then turns it into a real newline in the Body value, so
				// \n must not be swapped for a raw line break or a doubled backslash. The curly
				// apostrophes in the text are literal characters, so the file must keep an
				// encoding that preserves them. Each product carries exactly two Region entries:
				// country_code US with locale en-us, and CA with locale fr-ca. Both entries hold
				// the same English text. The key spellings (Product_ID, country_code, image, Link,
				// replace_interval and the rest) must stay in step with how ProductList maps them.
				// A renamed key is not reported; the matching property is simply left at its
				// default. replace_interval is 15 for the six mats and 90 for the five blades and
				// tools, so in the same unit a blade reminder comes six times less often than a
				// mat reminder.
				string JSONString = @"{
    ""Content"": ""Mat Maintenance"",
    ""Products"": [
        {
            ""Product_ID"": ""24_24_fabric"",
            ""Region"": [
				{
					""Name"": ""24 inch x 24 inch Fabric Grip Mat"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-24-x-24-fabric-grip-mat?variant=47856393290007"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""24 inch x 24 inch Fabric Grip Mat"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-24-x-24-fabric-grip-mat?variant=47856393290007"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
            ""replace_interval"": 15
        },
        {
            ""Product_ID"": ""24_24_standard"",
            ""Region"": [
				{
					""Name"": ""24 inch x 24 inch Standard Grip Mat"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-24-x-24-standard-grip-mat?variant=47856393683223"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""24 inch x 24 inch Standard Grip Mat"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-24-x-24-standard-grip-mat?variant=47856393683223"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
            ""replace_interval"": 15
        },
        {
            ""Product_ID"": ""12_12_fabric"",
            ""Region"": [
				{
					""Name"": ""12 inch x 12 inch Fabric Grip Mat"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-12-x-12-fabric-grip-mat?variant=47856393257239"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""12 inch x 12 inch Fabric Grip Mat"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-12-x-12-fabric-grip-mat?variant=47856393257239"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
            ""replace_interval"": 15
        },
        {
            ""Product_ID"": ""12_12_standard"",
            ""Region"": [
				{
					""Name"": ""12 inch x 12 inch Standard Grip Mat"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-12-x-12-standard-grip-mat?variant=47856393322775"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""12 inch x 12 inch Standard Grip Mat"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-12-x-12-standard-grip-mat?variant=47856393322775"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
            ""replace_interval"": 15
        },
        {
            ""Product_ID"": ""12_24_fabric"",
            ""Region"": [
				{
					""Name"": ""12 inch x 24 inch Fabric Grip Mat"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-12-x-24-fabric-grip-mat?variant=47856393355543"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""12 inch x 24 inch Fabric Grip Mat"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-12-x-24-fabric-grip-mat?variant=47856393355543"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
            ""replace_interval"": 15
        },
        {
            ""Product_ID"": ""12_24_standard"",
            ""Region"": [
				{
					""Name"": ""12 inch x 24 inch Standard Grip Mat"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-12-x-24-standard-grip-mat?variant=47856393650455"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""12 inch x 24 inch Standard Grip Mat"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-12-x-24-standard-grip-mat?variant=47856393650455"",
					""LinkDescription"": ""Need a new mat? Click below to find a replacement."",
					""ButtonText"": ""Shop for Mats"",
					""Headline"": ""Cutting Mat Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been crafting up a storm! How is your mat holding up?</p><p>If materials aren’t sticking well or shift during cutting, it might be time for a quick clean.</p><p>Mat Care Tips:</p><ul><li>Clear away any large pieces of stuck material.</li><li>Wash with warm water and mild dish soap - gently scrub with your hand, rinse, and air dry.</li><li>Baby wipes work too! Just be gentle.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
            ""replace_interval"": 15
        },
		{
			""Product_ID"": ""deboss_tool"",
			""Region"": [
				{
					""Name"": ""Deboss tool"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""Deboss tool"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
			""replace_interval"": 90
		},
		{
			""Product_ID"": ""rotary_blade"",
			""Region"": [
				{
					""Name"": ""Rotary Blade"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-rotary-blade-replacement-2-ct?variant=47927055188247"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""Rotary Blade"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-rotary-blade-replacement-2-ct?variant=47927055188247"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
			""replace_interval"": 90
		},
		{
			""Product_ID"": ""engraving_tool"",
			""Region"": [
				{
					""Name"": ""Engraving tool"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""Engraving tool"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
			""replace_interval"": 90
		},
		{
			""Product_ID"": ""deepcut_blade"",
			""Region"": [
				{
					""Name"": ""Deepcut Blade"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""Deepcut Blade"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
			""replace_interval"": 90
		},
		{
			""Product_ID"": ""basic_blade"",
			""Region"": [
				{
					""Name"": ""Basic Blade"",
					""country_code"": ""US"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-basic-blade-replacement-2-ct?variant=47927055089943"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""en-us""
				},
				{
					""Name"": ""Basic Blade"",
					""country_code"": ""CA"",
					""image"": ""https://www.craftshop.example"",
					""Link"": ""https://www.craftshop.example/collections/cutter-accessories/products/cutter-basic-blade-replacement-2-ct?variant=47927055089943"",
					""LinkDescription"": ""If you’re constantly increasing the cutting force, your blade might be dull. Get a replacement below!"",
					""ButtonText"": ""Shop for Blades"",
					""Headline"": ""Blade Care"",
					""Body"": ""<html><head>\n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n            font-family: Poppins;\n            font-size: 14px;\n            font-style: normal;\n            font-weight: 400;\n            line-height: normal;\n        }\n    </style>\n    \n    <style>\n        body {\n            -webkit-user-select: none; /* iOS/Safari */\n            -moz-user-select: none; /* Firefox */\n            -ms-user-select: none; /* Edge */\n            user-select: none; /* Standard */\n        }\n    </style>\n    </head><body><p>You’ve been busy! How is your blade cutting?</p><p>Taking care of your blade helps keep your cuts precise and your mat lasting longer.</p><p>Here are a couple tips for getting the best quality cut:</p><ul><li>Make sure your blade is firmly locked in place before cutting.</li><li>Regularly check for and remove any debris on the blade.</li><li>Deep grooves in your mat? Too much force can wear out both your blade and mat faster.</li></ul></body></html>"",
					""locale"": ""fr-ca""
				}
			],
			""replace_interval"": 90
		}
    ]
}";
				// The same deserialization as in GetProductDetailsAsync, so the online file and
				// this copy are read under identical rules. Because this text is fixed, a change
				// in the result can only come from a change in how ProductList maps these keys.
				ProductList products = Newtonsoft.Json.JsonConvert.DeserializeObject<ProductList>(JSONString); // Requires Newtonsoft.Json
				// The string is parsed again on every call, so each caller gets a new ProductList
				// graph. Changing the returned objects does not affect what later calls return.
				return products;
			}
			catch (Exception e)
			{
				// Only the message is printed, as in GetProductDetailsAsync.
				Console.WriteLine("An error occurred: " + e.Message);
				// The caller receives null here just as it would after a failed download, so the
				// two methods share one failure contract.
				return null;
			};
		}
	}
}
