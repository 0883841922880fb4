/*
 * Wraps each fabric stash HTTP endpoint in a method that builds a URL from the shared ApiConfig,
 * sends it through ApiConfig.SendAsync and turns the reply into a RequestResult. On a success
 * status the body is deserialized with Newtonsoft.Json into the expected model. On any other
 * status the body text is written to the console and returned as the message, along with the
 * mapped status code. Any thrown exception becomes a Failed result carrying its message, so
 * callers get a result rather than an exception. No state is kept between calls beyond the
 * injected configuration, so the methods can be called in any order.
 */
using quasaBex.App.Shared.Models.DTO;
using Newtonsoft.Json;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Services;

public class FabricStashApiService : IFabricStashApiService
{
    /// <summary>
    /// Supplies both the endpoint URL templates and the SendAsync call that every method routes its
    /// request through.
    /// </summary>
    private readonly ApiConfig _apiConfig;

    public FabricStashApiService(ApiConfig apiConfig)
    {
        _apiConfig = apiConfig;
    }

    /// <summary>
    /// Fetches all of the user's fabrics as one GetFabricsResponse. When anything goes wrong,
    /// callers get null Data with a non-OK status rather than an exception.
    /// </summary>
    public async Task<RequestResult<GetFabricsResponse>> GetFabricsAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The template's placeholders at indexes 0, 1 and 2 are filled with 0, 0 and true. If
            // the template references a higher index, string.Format throws FormatException, which
            // the catch below turns into a Failed result.
            var url = string.Format(_apiConfig.GetFabricsUrl, 0, 0, true);
            var response = await _apiConfig.SendAsync(HttpMethod.Get, url, cancellationToken: cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // Reading the body honours the token, so a cancelled read ends up in the catch as
                // Failed.
                var content = await response.Content.ReadAsStringAsync(cancellationToken);

                var model = JsonConvert.DeserializeObject<GetFabricsResponse>(content);

                return new RequestResult<GetFabricsResponse>(model, RequestStatusCode.OK, response.ReasonPhrase);
            }

            // For non-success replies the raw body text becomes the result message, not the reason
            // phrase, so callers see whatever error detail the server sent.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            Console.WriteLine(error);

            // ToRequestStatusCode translates the HttpStatusCode into the app's RequestStatusCode,
            // which is the value FabricStashService compares against Unauthorized.
            return new RequestResult<GetFabricsResponse>(null, response.StatusCode.ToRequestStatusCode(), error);

        }
        catch (Exception ex)
        {
            // The catch also takes OperationCanceledException, so a cancelled request returns
            // Failed instead of propagating the cancellation.
            Console.WriteLine(ex.Message);
            return new RequestResult<GetFabricsResponse>(null, RequestStatusCode.Failed, ex.Message);
        }
    }

    /// <summary>
    /// Same request pattern as GetFabricsAsync, except that the URL is used as-is with no
    /// placeholders and the body is read as a JSON array of fabric types.
    /// </summary>
    public async Task<RequestResult<IEnumerable<FabricType>>> GetFabricsTypesAsync(CancellationToken cancellationToken)
    {
        try
        {
            var url = _apiConfig.GetFabricTypesUrl;
            var response = await _apiConfig.SendAsync(HttpMethod.Get, url, cancellationToken: cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync(cancellationToken);

                var model = JsonConvert.DeserializeObject<IEnumerable<FabricType>>(content);

                return new RequestResult<IEnumerable<FabricType>>(model, RequestStatusCode.OK, response.ReasonPhrase);
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            Console.WriteLine(error);

            return new RequestResult<IEnumerable<FabricType>>(null, response.StatusCode.ToRequestStatusCode(), error);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return new RequestResult<IEnumerable<FabricType>>(null, RequestStatusCode.Failed, ex.Message);
        }

    }
    /// <summary>
    /// Loads the material list; FabricStashService projects these items into FabricComposition
    /// objects.
    /// </summary>
    public async Task<RequestResult<IEnumerable<FabricMaterial>>> GetFabricMaterialsAsync(CancellationToken cancellationToken)
    {
        try
        {
            var url = _apiConfig.GetFabricMaterialsUrl;
            var response = await _apiConfig.SendAsync(HttpMethod.Get, url, cancellationToken: cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync(cancellationToken);

                var model = JsonConvert.DeserializeObject<IEnumerable<FabricMaterial>>(content);

                return new RequestResult<IEnumerable<FabricMaterial>>(model, RequestStatusCode.OK, response.ReasonPhrase);
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            Console.WriteLine(error);

            return new RequestResult<IEnumerable<FabricMaterial>>(null, response.StatusCode.ToRequestStatusCode(), error);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return new RequestResult<IEnumerable<FabricMaterial>>(null, RequestStatusCode.Failed, ex.Message);
        }
    }


    /// <summary>
    /// Creates or updates a fabric in one call, choosing the verb by whether the fabric already has
    /// an ID. It returns the fabric deserialized from the reply, not the object passed in.
    /// </summary>
    public async Task<RequestResult<Fabric>> SaveFabricAsync(Fabric fabricDetails, CancellationToken cancellationToken)
    {
        try
        {
            // The whole fabric, ID included, is serialized before the verb is chosen, so POST and
            // PUT send the same body.
            var payload = JsonConvert.SerializeObject(fabricDetails);
            var method = HttpMethod.Post;
            var url = _apiConfig.AddFabricUrl;

            // A null or empty ID means a new fabric and a POST to AddFabricUrl. An ID such as "42"
            // switches to PUT, with "42" placed at index 0 of UpdateOrDeleteFabricUrl.
            if (!string.IsNullOrEmpty(fabricDetails.ID))
            {
                method = HttpMethod.Put;
                url = string.Format(_apiConfig.UpdateOrDeleteFabricUrl, fabricDetails.ID);
            }

            var response = await _apiConfig.SendAsync(method, url, payload, cancellationToken: cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync(cancellationToken);
                var model = JsonConvert.DeserializeObject<Fabric>(content);
                return new RequestResult<Fabric>(model, RequestStatusCode.OK, response.ReasonPhrase);
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            Console.WriteLine(error);

            return new RequestResult<Fabric>(null, response.StatusCode.ToRequestStatusCode(), error);

        }
        catch (Exception ex)
        {

            Console.WriteLine(ex.Message);
            return new RequestResult<Fabric>(null, RequestStatusCode.Failed, ex.Message);
        }
    }

    /// <summary>
    /// Uses the same URL template as the update path in SaveFabricAsync; only the DELETE verb
    /// differs.
    /// </summary>
    public async Task<RequestResult<string>> DeleteCustomFabricAsync(string fabricId, CancellationToken cancellationToken)
    {
        try
        {
            var url = string.Format(_apiConfig.UpdateOrDeleteFabricUrl, fabricId);
            var response = await _apiConfig.SendAsync(HttpMethod.Delete, url, cancellationToken: cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // No body is read on success; the fixed string "OK" only signals that the call
                // worked.
                return new RequestResult<string>("OK", RequestStatusCode.OK, response.ReasonPhrase);
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            Console.WriteLine(error);

            return new RequestResult<string>(null, response.StatusCode.ToRequestStatusCode(), error);

        }
        catch (Exception ex)
        {

            Console.WriteLine(ex.Message);
            return new RequestResult<string>(null, RequestStatusCode.Failed, ex.Message);
        }
    }

    /// <summary>
    /// Restore is a PUT to its own template, with the fabric ID in the URL and no payload argument.
    /// </summary>
    public async Task<RequestResult<string>> RestoreFabricAsync(string fabricId, CancellationToken cancellationToken)
    {
        try
        {
            var url = string.Format(_apiConfig.RestoreFabricUrl, fabricId);
            var response = await _apiConfig.SendAsync(HttpMethod.Put, url, cancellationToken: cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                return new RequestResult<string>("OK", RequestStatusCode.OK, response.ReasonPhrase);
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            Console.WriteLine(error);

            return new RequestResult<string>(null, response.StatusCode.ToRequestStatusCode(), error);

        }
        catch (Exception ex)
        {

            Console.WriteLine(ex.Message);
            return new RequestResult<string>(null, RequestStatusCode.Failed, ex.Message);
        }
    }

    /// <summary>
    /// Returns the fabrics from the trash endpoint, deserialized straight from the array in the
    /// body.
    /// </summary>
    public async Task<RequestResult<IEnumerable<Fabric>>> GetDeletedFabricsAsync(CancellationToken cancellationToken)
    {
        try
        {
            var url = _apiConfig.GetFabricTrashUrl;
            var response = await _apiConfig.SendAsync(HttpMethod.Get, url, cancellationToken: cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync(cancellationToken);
                var model = JsonConvert.DeserializeObject<IEnumerable<Fabric>>(content);

                return new RequestResult<IEnumerable<Fabric>>(model, RequestStatusCode.OK, response.ReasonPhrase);
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            Console.WriteLine(error);

            return new RequestResult<IEnumerable<Fabric>>(null, response.StatusCode.ToRequestStatusCode(), error);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return new RequestResult<IEnumerable<Fabric>>(null, RequestStatusCode.Failed, ex.Message);
        }
    }
}
