using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Configurator.Clip.Services;

/// <summary>
/// HTTP client of the payments service (005) as FrmBackendTester uses it: login or API key, Evo
/// sale (202 Accepted), status polling, folio/ptr metadata and look-ups by PaymentId or
/// Idempotency-Key.
/// </summary>
public class BackendApiService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _httpClient = new();
    private string _baseUrl = "http://localhost:5070";

    public void SetBaseUrl(string baseUrl)
    {
        _baseUrl = baseUrl.Trim().TrimEnd('/');
    }

    /// <summary>
    /// The key goes in X-Api-Key and replaces a Bearer token from an earlier login.
    /// </summary>
    public void SetApiKey(string apiKey)
    {
        _httpClient.DefaultRequestHeaders.Authorization = null;
        _httpClient.DefaultRequestHeaders.Remove("X-Api-Key");
        _httpClient.DefaultRequestHeaders.Add("X-Api-Key", apiKey);
    }

    /// <summary>
    /// POST /api/v1/auth/login; on 200 the access token is sent as Bearer from then on.
    /// </summary>
    public async Task<bool> LoginAsync(string username, string password)
    {
        var login = new LoginRequest { Username = username, Password = password };
        using var response = await _httpClient.PostAsync(_baseUrl + "/api/v1/auth/login", ToJson(login));
        if (!response.IsSuccessStatusCode) return false;

        var tokens = await ReadJsonAsync<AuthTokenResponseDto>(response);
        if (string.IsNullOrEmpty(tokens?.AccessToken)) return false;

        _httpClient.DefaultRequestHeaders.Remove("X-Api-Key");
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokens.AccessToken);
        return true;
    }

    /// <summary>
    /// POST /api/v1/evo/payments with the Idempotency-Key header; a refusal throws with the
    /// service's answer.
    /// </summary>
    public async Task<AcceptedPaymentResponse> CreatePaymentAsync(CreatePaymentRequest request, string idempotencyKey)
    {
        using var message = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/api/v1/evo/payments") { Content = ToJson(request) };
        message.Headers.Add("Idempotency-Key", idempotencyKey);
        using var response = await _httpClient.SendAsync(message);
        await EnsureSuccessAsync(response);
        return await ReadJsonAsync<AcceptedPaymentResponse>(response);
    }

    /// <summary>
    /// GET /api/v1/payments/{paymentId}; null when the service answers 404.
    /// </summary>
    public Task<PaymentStatusResponse?> GetPaymentStatusAsync(Guid paymentId)
    {
        return GetStatusAsync(_baseUrl + "/api/v1/payments/" + paymentId);
    }

    /// <summary>
    /// GET /api/v1/payments/idempotency/{key}; null when the service answers 404.
    /// </summary>
    public Task<PaymentStatusResponse?> GetPaymentStatusByIdempotencyKeyAsync(string idempotencyKey)
    {
        return GetStatusAsync(_baseUrl + "/api/v1/payments/idempotency/" + Uri.EscapeDataString(idempotencyKey));
    }

    /// <summary>
    /// PATCH /api/v1/evo/payments/{paymentId}/metadata with the folio and account pointer.
    /// </summary>
    public async Task<bool> UpdateMetadataAsync(Guid paymentId, long accountPtr, string folio)
    {
        var body = new UpdateTransactionMetadataRequest { AccountPtr = accountPtr, Folio = folio };
        using var message = new HttpRequestMessage(new HttpMethod("PATCH"), _baseUrl + "/api/v1/evo/payments/" + paymentId + "/metadata") { Content = ToJson(body) };
        using var response = await _httpClient.SendAsync(message);
        return response.IsSuccessStatusCode;
    }

    private async Task<PaymentStatusResponse?> GetStatusAsync(string url)
    {
        using var response = await _httpClient.GetAsync(url);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        await EnsureSuccessAsync(response);
        return await ReadJsonAsync<PaymentStatusResponse>(response);
    }

    private static StringContent ToJson(object value)
    {
        return new StringContent(JsonSerializer.Serialize(value, value.GetType(), JsonOptions), Encoding.UTF8, "application/json");
    }

    private static async Task<T> ReadJsonAsync<T>(HttpResponseMessage response)
    {
        var json = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<T>(json, JsonOptions)!;
    }

    private static async Task EnsureSuccessAsync(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode) return;
        var body = await response.Content.ReadAsStringAsync();
        throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {body}");
    }
}
