/*
 * Reports and activates the application's license. With no saved license, it runs a 30-day trial
 * measured from a start time that is written to trial.json on the first check. With a saved
 * license, it re-verifies the key's HMAC signature and compares the decoded expiry date and vessel
 * name with the saved fields. It then maps the current time to valid, warning, expired or blocked.
 * Activation stores only a key whose signature verifies, and both files live under the user's
 * application data folder.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace Galvetro.Api.Controllers;

public class LicenseActivateRequest
{
    public string Key { get; set; } = string.Empty;
}

public class LicenseData
{
    public string Key { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public string VesselName { get; set; } = string.Empty;
    public DateTime ActivatedAt { get; set; }
}

[ApiController]
[Route("api/license")]
public class LicenseController : ControllerBase
{
    /// <summary>
    /// HMAC key used by ComputeSignature; a key signed with any other value fails ParseKey.
    /// </summary>
    private const string Secret = "LICENSE_SECRET_PLACEHOLDER";
    /// <summary>
    /// Days after ExpiresAt during which the status is expired rather than blocked.
    /// </summary>
    private const int GracePeriodDays = 30;
    private const int WarningDays = 30;
    private const int TrialDays = 30;

    private static string LicenseFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Galvetro", "license.json");

    [HttpGet]
    public ActionResult<object> GetStatus()
    {
        var license = LoadLicense();

        if (license == null)
        {
            var trialStart = GetOrCreateTrialStart();
            var trialEnd = trialStart.AddDays(TrialDays);
            var now = DateTime.Now;

            // Past trialEnd the status is blocked, within the last 7 days it is trial-ending, and
            // otherwise trial. For example, a start on day 1 ends on day 31 and turns trial-ending
            // from the same time on day 24.
            if (now > trialEnd)
            {
                return Ok(new { status = "blocked", expiresAt = trialEnd, gracePeriodEnd = trialEnd, serviceExpiryDate = trialEnd });
            }
            if (trialEnd.AddDays(-7) <= now)
            {
                return Ok(new { status = "trial-ending", expiresAt = trialEnd, gracePeriodEnd = trialEnd, serviceExpiryDate = trialEnd });
            }
            return Ok(new { status = "trial", expiresAt = trialEnd, gracePeriodEnd = trialEnd, serviceExpiryDate = trialEnd });
        }

        // Validate key on every status check to prevent tampering
        var parsed = ParseKey(license.Key);
        // A key that no longer verifies, or whose decoded expiry date or vessel differs from the
        // stored fields, blocks immediately.
        if (parsed == null || parsed.Value.expiry.Date != license.ExpiresAt.Date || parsed.Value.vessel != license.VesselName)
        {
            return Ok(new { status = "blocked", expiresAt = license.ExpiresAt, gracePeriodEnd = license.ExpiresAt, serviceExpiryDate = (DateTime?)null });
        }

        var now2 = DateTime.Now;
        var graceEnd = license.ExpiresAt.AddDays(GracePeriodDays);

        // Boundaries are checked from the latest to the earliest. For an ExpiresAt of day 100, the
        // status is valid before day 70, warning from day 70, expired after day 100 and blocked
        // after day 130.
        if (now2 > graceEnd)
        {
            return Ok(new { status = "blocked", expiresAt = license.ExpiresAt, gracePeriodEnd = graceEnd, serviceExpiryDate = (DateTime?)null, vesselName = license.VesselName });
        }
        if (now2 > license.ExpiresAt)
        {
            return Ok(new { status = "expired", expiresAt = license.ExpiresAt, gracePeriodEnd = graceEnd, serviceExpiryDate = (DateTime?)null, vesselName = license.VesselName });
        }
        if (license.ExpiresAt.AddDays(-WarningDays) <= now2)
        {
            return Ok(new { status = "warning", expiresAt = license.ExpiresAt, gracePeriodEnd = graceEnd, serviceExpiryDate = (DateTime?)null, vesselName = license.VesselName });
        }
        return Ok(new { status = "valid", expiresAt = license.ExpiresAt, gracePeriodEnd = graceEnd, serviceExpiryDate = (DateTime?)null, vesselName = license.VesselName });
    }

    [HttpPost]
    public ActionResult<object> Activate(LicenseActivateRequest request)
    {
        // A null key becomes empty and surrounding whitespace is removed, so the stored Key is
        // exactly the string that verified.
        var key = request.Key?.Trim() ?? "";

        var parsed = ParseKey(key);
        // An invalid key still returns 200, with success false, and leaves any saved license
        // untouched.
        if (parsed == null)
            return Ok(new { success = false, message = "Invalid license key" });

        var license = new LicenseData
        {
            Key = key,
            ExpiresAt = parsed.Value.expiry,
            VesselName = parsed.Value.vessel,
            ActivatedAt = DateTime.Now
        };

        SaveLicense(license);
        return Ok(new { success = true });
    }

    /// <summary>
    /// Returns null on any decode, format, signature or date failure, including exceptions thrown
    /// by Base64 decoding.
    /// </summary>
    private static (DateTime expiry, string vessel)? ParseKey(string key)
    {
        try
        {
            // Dots are removed, then '=' padding restores a length that is a multiple of 4; for
            // example, 10 characters gain two '='.
            var base64 = key.Replace(".", "");
            var padded = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            var bytes = Convert.FromBase64String(padded);
            var decoded = Encoding.UTF8.GetString(bytes);

            // The decoded text must have exactly three '|'-separated fields: expiry, vessel and
            // signature. A vessel name containing '|' therefore fails.
            var parts = decoded.Split('|');
            if (parts.Length != 3) return null;

            var expiryStr = parts[0];
            var vessel = parts[1];
            var sig = parts[2];

            // The signature is recomputed over the first two fields and compared as text.
            var expectedSig = ComputeSignature(expiryStr + "|" + vessel);
            if (sig != expectedSig) return null;

            // The expiry is parsed with current-culture rules only after the signature matches.
            if (!DateTime.TryParse(expiryStr, out var expiry)) return null;

            return (expiry, vessel);
        }
        catch
        {
            return null;
        }
    }

    private static string ComputeSignature(string data)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret));
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
        // Only the first 12 characters of the Base64 HMAC-SHA256 digest form the signature.
        return Convert.ToBase64String(hash)[..12];
    }

    private static string FormatAsKey(string base64)
    {
        // Removes padding and maps '+' to 'P' and '/' to 'Q'. It then joins blocks of four with
        // dashes; for example, 10 characters become blocks of 4, 4 and 2.
        var cleaned = base64.Replace("=", "").Replace("+", "P").Replace("/", "Q");
        var parts = new List<string>();
        for (int i = 0; i < cleaned.Length; i += 4)
        {
            parts.Add(cleaned.Substring(i, Math.Min(4, cleaned.Length - i)));
        }
        return string.Join("-", parts);
    }

    private static string TrialFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Galvetro", "trial.json");

    private static DateTime GetOrCreateTrialStart()
    {
        if (System.IO.File.Exists(TrialFilePath))
        {
            try
            {
                var json = System.IO.File.ReadAllText(TrialFilePath);
                var trial = JsonSerializer.Deserialize<TrialData>(json);
                // A readable file returns its stored start. An unreadable file, or one that
                // deserializes to null, falls through and is overwritten with a new start time.
                if (trial != null) return trial.StartedAt;
            }
            catch { }
        }

        // First run — record trial start
        var data = new TrialData { StartedAt = DateTime.Now };
        var dir = Path.GetDirectoryName(TrialFilePath)!;
        Directory.CreateDirectory(dir);
        System.IO.File.WriteAllText(TrialFilePath, JsonSerializer.Serialize(data));
        return data.StartedAt;
    }

    private static LicenseData? LoadLicense()
    {
        // A missing or unparsable file yields null, which GetStatus treats as trial mode.
        if (!System.IO.File.Exists(LicenseFilePath)) return null;
        try
        {
            var json = System.IO.File.ReadAllText(LicenseFilePath);
            return JsonSerializer.Deserialize<LicenseData>(json);
        }
        catch
        {
            return null;
        }
    }

    private static void SaveLicense(LicenseData data)
    {
        var dir = Path.GetDirectoryName(LicenseFilePath)!;
        // Creates the folder if needed, then overwrites any previous license file.
        Directory.CreateDirectory(dir);
        var json = JsonSerializer.Serialize(data);
        System.IO.File.WriteAllText(LicenseFilePath, json);
    }
}

/// <summary>
/// Persisted shape of trial.json.
/// </summary>
public class TrialData
{
    public DateTime StartedAt { get; set; }
}
