namespace Quamerio.Miretro.Io;

public static class HttpClientExtensions
{
    /// <summary>
    /// Returns quietly on any 2xx status; otherwise throws, adding the reply body when present so
    /// the server's reason reaches the log.
    /// </summary>
    public static async Task ValidateResponseStatus(this HttpResponseMessage response)
    {
        // Non-success status code
        if (!response.IsSuccessStatusCode)
        {
            // Try to grab any error info from the body
            var content = await response.Content.ReadAsStringAsync();
            if (!string.IsNullOrEmpty(content))
            {
                throw new Exception($"Request Failed ({response.StatusCode}): {content}");
            }

            // No content just generic message
            throw new Exception($"Request Failed ({response.StatusCode})");
        }
    }
}
