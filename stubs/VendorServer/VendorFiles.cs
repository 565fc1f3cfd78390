// Stand-in for the vendor's web servers: writes, under a VendorProxy root, the files that the app
// downloads, at the URLs that its code names and in the formats that its readers take:
//   store version     TopViewModel.StartDownLoadVersionInfo(CT)    -> Models/VersionUpdate.cs VersionInformation
//   distributors      DistributorListModel.StartDownLoadDistributor* -> Models/DistributorModel.cs DistributorVersion, Definitions
//   firmware RS/CT    UpdateFirmwareViewModel.FirmwareUrl/BinaryURL -> Models/DistributorModel.cs UpdateInformation,
//                     and the binary that Bluetooth/FirmwareData.cs TryParseFirmwareData reads.
// All XML is UTF-8 without a byte order mark, root namespace "elnozo".
using System.Security.Cryptography;
using System.Xml.Linq;

namespace VendorServer;

/// <summary>One Distributor element of DistributorTable_UTF8.xml. Locale is an ISO 3166 alpha-3 country code.</summary>
public record DistributorEntry(string Locale, string Name, string Phone, string PhoneLong, string Mail, string Identifier = "1", string Service = "Telecom");

public static class VendorFiles
{
    public const string StoreVersionUrl = "https://www.vendor.example/dev/splicers/MobileApp/SplicePlus/Version/StoreVersionInformation.xml";
    public const string DistributorVersionUrl = "https://www.splicer-vendor.example/dev/splicers/common/Distributors/Telecom/DistributorVersion.xml";
    public const string DistributorTableUrl = "https://www.splicer-vendor.example/dev/splicers/common/Distributors/Telecom/DistributorTable_UTF8.xml";
    static readonly XNamespace Elnozo = "elnozo";

    /// <summary>deviceType is "RS" or "CT".</summary>
    public static string FirmwareInformationUrl(string deviceType)
    {
        return "https://updates.example/dev/splicers/Tools/" + deviceType + "/Update/UpdateInformation.xml";
    }

    public static string FirmwareBinaryUrl(string deviceType, string fileName)
    {
        return "https://updates.example/dev/splicers/Tools/" + deviceType + "/Update/Bin/" + fileName;
    }

    /// <summary>The file that VendorProxy serves for url: root/HOST/PATH.</summary>
    public static string PathFor(string root, string url)
    {
        var uri = new Uri(url);
        return Path.Combine(root, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
    }

    /// <summary>
    /// StoreVersionInformation.xml with one Update entry per store (default: "PlayStore" and
    /// "HomePage", the two names that INativeApp.GetVersionName reports). version must parse as
    /// System.Version; link is what the update popup's button opens.
    /// </summary>
    public static string WriteStoreVersion(string root, string version, string link, params string[] stores)
    {
        if (stores.Length == 0)
        {
            stores = new[] { "PlayStore", "HomePage" };
        }
        return Write(root, StoreVersionUrl, new XElement(Elnozo + "UpdateInformation",
            stores.Select(store => new XElement(Elnozo + "Update",
                new XAttribute("mobile", "Android"), new XAttribute("store", store), new XAttribute("date", Today()),
                new XElement(Elnozo + "version", version),
                new XElement(Elnozo + "url", link),
                new XElement(Elnozo + "information", "Version " + version)))));
    }

    /// <summary>DistributorVersion.xml with version, and DistributorTable_UTF8.xml with the distributors.</summary>
    public static void WriteDistributors(string root, string version, params DistributorEntry[] distributors)
    {
        Write(root, DistributorVersionUrl, new XElement(Elnozo + "Definitions",
            new XElement(Elnozo + "Update", new XAttribute("date", Today()), new XElement(Elnozo + "version", version))));
        Write(root, DistributorTableUrl, new XElement(Elnozo + "Definitions",
            new XElement(Elnozo + "ListOfServices", distributors.Select(d => d.Service).Distinct().Select(service => new XElement(Elnozo + "Service", service))),
            new XElement(Elnozo + "DistributorTable", distributors.Select(d => new XElement(Elnozo + "Distributor",
                new XAttribute("Identifier", d.Identifier), new XAttribute("Locale", d.Locale), new XAttribute("Service", d.Service),
                new XElement(Elnozo + "name", d.Name),
                new XElement(Elnozo + "phone", d.Phone),
                new XElement(Elnozo + "phone_long", d.PhoneLong),
                new XElement(Elnozo + "e_mail", d.Mail))))));
    }

    /// <summary>
    /// A firmware file as FirmwareData.TryParseFirmwareData reads it: a 44-byte header of
    /// little-endian UInt32 offsets and sizes (host at 44, stack, app), the SHA-1 of all bytes after
    /// the header at 24..43 (or sha1Override, 20 bytes, to make a file that the check refuses), then
    /// host, stack and app. Limits: host and app 60 KiB, stack 128 KiB.
    /// </summary>
    public static byte[] BuildFirmware(byte[] host, byte[] stack, byte[] app, byte[] sha1Override = null)
    {
        var payload = host.Concat(stack).Concat(app).ToArray();
        var header = new byte[44];
        var fields = new[] { 44, host.Length, 44 + host.Length, stack.Length, 44 + host.Length + stack.Length, app.Length };
        for (int i = 0; i < fields.Length; i++)
        {
            BitConverter.GetBytes((uint)fields[i]).CopyTo(header, i * 4);
        }
        (sha1Override ?? SHA1.HashData(payload)).CopyTo(header, 24);
        return header.Concat(payload).ToArray();
    }

    /// <summary>
    /// UpdateInformation.xml for deviceType ("RS" or "CT") naming version, date, size and file, and
    /// the file itself under Update/Bin/. The file name keeps a single dot, since the app makes its
    /// temporary name with file_name.Replace(".", "_tmp."). Returns the file name.
    /// </summary>
    public static string WriteFirmware(string root, string deviceType, string version, byte[] firmwareFile, string fileName = null)
    {
        fileName = fileName ?? deviceType + "_" + version.Replace(".", "_") + ".selnodor";
        Write(root, FirmwareInformationUrl(deviceType), new XElement(Elnozo + "UpdateInformation",
            new XElement(Elnozo + "Update", new XAttribute("model", deviceType), new XAttribute("date", Today()),
                new XElement(Elnozo + "version", version),
                new XElement(Elnozo + "appversion", "1.0.0"),
                new XElement(Elnozo + "directory", "Bin"),
                new XElement(Elnozo + "file_name", fileName),
                new XElement(Elnozo + "file_size", firmwareFile.Length.ToString()),
                new XElement(Elnozo + "bfilename", ""),
                new XElement(Elnozo + "bfilesize", ""),
                new XElement(Elnozo + "information", "Firmware " + version))));
        var path = PathFor(root, FirmwareBinaryUrl(deviceType, fileName));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, firmwareFile);
        return fileName;
    }

    static string Write(string root, string url, XElement element)
    {
        var path = PathFor(root, url);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + element + "\n");
        return path;
    }

    static string Today()
    {
        return DateTime.Now.ToString("yyyy/MM/dd");
    }
}
