/*
 * Describes the running assembly in a readable form and in a pipe-separated form: its file version
 * plus a build timestamp taken from the assembly file's last write time, shown in the Pacific time
 * zone. Both methods repeat the same date calculation, and both swallow any exception, returning
 * empty text instead.
 */
using System.Diagnostics;

namespace Jalsanix.Payments.Service.Services;

public class BuildVersion
{
    /// <summary>
    /// Gets the build version text.
    /// </summary>
    public string GetBuildVersionText(bool inDocker, string environment)
    {
        var phrase = string.Empty;

        try
        {
            var fi = FileVersionInfo.GetVersionInfo(typeof(BuildVersion).Assembly.Location);
            var apiVersion = fi.FileVersion;
            var filePath = typeof(BuildVersion).Assembly.Location;

            var fileBuildDate = filePath;
            var fileBuildDateString = fi.FileBuildPart.ToString();
            // FileBuildPart is read as text and sliced at positions 0–2 and 2–5, so a build number
            // with fewer than five digits makes Substring throw and the method falls through to
            // its empty result.
            var buildDayAdd = Convert.ToInt32(fileBuildDateString.Substring(2, 3));
            var buildYearSubtract = Convert.ToInt32(fileBuildDateString.Substring(0, 2));
            var fileBuildDateTime = Convert.ToDateTime("1/1/" + buildYearSubtract.ToString());
            var fileBuildDateTimeString = File.GetLastWriteTime(fileBuildDate).ToLongTimeString();
            var fileBuildDateShortString = File.GetLastWriteTime(fileBuildDate).ToShortDateString();
            // The time of day of the local write time is converted to UTC and added to the UTC
            // write date, which gives the file's write instant in UTC before the zone conversion.
            var fileBuildDateTimeDate = DateTime.Parse(fileBuildDateTimeString);
            var fileBuildDateTimeTimeUtc = fileBuildDateTimeDate.ToUniversalTime();
            var fileBuildDateTimeShortDate = Convert.ToDateTime(File.GetLastWriteTimeUtc(fileBuildDate).ToShortDateString());
            var fileBuildDateTimeTimeSum = fileBuildDateTimeShortDate + new TimeSpan(0, fileBuildDateTimeTimeUtc.Hour, fileBuildDateTimeTimeUtc.Minute, fileBuildDateTimeTimeUtc.Second, fileBuildDateTimeTimeUtc.Millisecond);
            // If the zone id cannot be found, the exception is caught and the phrase stays empty;
            // on success the timestamp is formatted as yyyy/MM/dd HH:mm:ss.
            var fileBuildDateTimeTimeSumLocal = TimeZoneInfo.ConvertTimeFromUtc(fileBuildDateTimeTimeSum, TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time")).ToString("yyyy/MM/dd HH:mm:ss");

            phrase = fileBuildDateTimeTimeSumLocal;
            // The first part reads "Api version: <FileVersion>     Build Date: <timestamp>" after
            // two line breaks.
            phrase = System.Environment.NewLine + System.Environment.NewLine + "Api version: " + apiVersion + "     Build Date: " + phrase;
            var phrase2 = System.Environment.NewLine + System.Environment.NewLine + "System: Native installation, ";
            if (inDocker)
            {
                phrase2 = System.Environment.NewLine + System.Environment.NewLine + "System: Composed installation, ";
            }
            // The second part reads "System: Native installation," or "Composed installation,"
            // when inDocker is set, then the environment name and " environment.", with two spaces
            // before the name.
            phrase = phrase + phrase2 + " " + environment + " environment.";

            return phrase;
        }
        catch { }

        return phrase;
    }

    /// <summary>
    /// Gets the build version data.
    /// </summary>
    public string GetBuildVersionData()
    {
        try
        {
            var fi = FileVersionInfo.GetVersionInfo(typeof(BuildVersion).Assembly.Location);
            var apiVersion = fi.FileVersion;
            var filePath = typeof(BuildVersion).Assembly.Location;

            //We must set a build date (AssemblyInfo) for this to work
            var fileBuildDate = filePath;
            var fileBuildDateString = fi.FileBuildPart.ToString();
            var buildDayAdd = Convert.ToInt32(fileBuildDateString.Substring(2, 3));
            var buildYearSubtract = Convert.ToInt32(fileBuildDateString.Substring(0, 2));
            var fileBuildDateTime = Convert.ToDateTime("1/1/" + buildYearSubtract.ToString());
            var fileBuildDateTimeString = File.GetLastWriteTime(fileBuildDate).ToLongTimeString();
            var fileBuildDateShortString = File.GetLastWriteTime(fileBuildDate).ToShortDateString();
            var fileBuildDateTimeDate = DateTime.Parse(fileBuildDateTimeString);
            var fileBuildDateTimeTimeUtc = fileBuildDateTimeDate.ToUniversalTime();
            var fileBuildDateTimeShortDate = Convert.ToDateTime(File.GetLastWriteTimeUtc(fileBuildDate).ToShortDateString());
            var fileBuildDateTimeTimeSum = fileBuildDateTimeShortDate + new TimeSpan(0, fileBuildDateTimeTimeUtc.Hour, fileBuildDateTimeTimeUtc.Minute, fileBuildDateTimeTimeUtc.Second, fileBuildDateTimeTimeUtc.Millisecond);
            var fileBuildDateTimeTimeSumLocal = TimeZoneInfo.ConvertTimeFromUtc(fileBuildDateTimeTimeSum, TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time")).ToString("yyyy/MM/dd HH:mm:ss");

            // Version and timestamp are joined by "|"; on failure both sides are empty and the
            // result is just "|", so callers can always split it into two parts.
            return apiVersion + "|" + fileBuildDateTimeTimeSumLocal;
        }
        catch { }

        return string.Empty + "|" + string.Empty;
    }
}
