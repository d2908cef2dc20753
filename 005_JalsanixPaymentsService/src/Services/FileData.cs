/*
 * A plain mutable record for one file entry: its name, version, byte size, description, last
 * update time, an integer enabled flag and a URL.
 */
namespace Jalsanix.Payments.Service.Services;

public class FileData
{
    public int Id { get; set; }
    public int System { get; set; }
    public string FileName { get; set; }
    public string Version { get; set; }
    public long Size { get; set; }
    public string Description { get; set; }
    public DateTime LastUpdateOn { get; set; }
    public int Enabled { get; set; }
    public string Url { get; set; }
    
}
