namespace CommonDialogs.CommonDialogs
{
  /// <summary>
  /// Holds only the texts the about dialog displays. Any property left null is shown as empty text.
  /// </summary>
  public class InfoData
  {
    public ProductTypeEnum ProductType { get; set; }

    /// <summary>
    /// Titel des Fensters
    /// </summary>
    public string DialogTitle { get; set; }

    /// <summary>
    /// Name des Produktes (z.B. ViSi-Server)
    /// </summary>
    public string ProductName { get; set; }

    /// <summary>
    /// ViSi-Version (z.B. 11.1)
    /// </summary>
    public string ProductVersion { get; set; }

    /// <summary>
    /// SVN-Revision (z.B. r18343)
    /// </summary>
    public string SVNRevision { get; set; }

    /// <summary>
    /// Zwischenueberschrift fuer Adressdaten (z.B. International)
    /// </summary>
    public string AdressHeading { get; set; }

    /// <summary>
    /// Adressdaten
    /// </summary>
    public string AdressValue { get; set; }

    /// <summary>
    /// Zwischenueberschrift fuer Internetdaten (z.B. Im Internet)
    /// </summary>
    public string VisionInternetHeading { get; set; }

    /// <summary>
    /// Internetseite des Produktes
    /// </summary>
    public string VisionWebLink { get; set; }

    /// <summary>
    /// Internetseite der Firma
    /// </summary>
    public string CompanyWebLink { get; set; }

    /// <summary>
    /// Zwischenueberschrift fuer Lizenzdaten Fremdprodukt (z.B. IO-Library - Simplewebserver)
    /// </summary>
    public string ThirdPartyHeading { get; set; }

    /// <summary>
    /// Lizenzdaten (z.B. V. 11.01.00 (SVN-Revision 4406))
    /// </summary>
    public string ThirdPartyValue { get; set; }

    /// <summary>
    /// Zusätzliche Informationen (z.B. V. 11.01.00 (SVN-Revision 4406))
    /// </summary>
    public string AdditionalValue { get; set; }

    /// <summary>
    /// Entwickler Informationen
    /// </summary>
    public string DeveloperInfo { get; set; }

    /// <summary>
    /// Advisor Informationen
    /// </summary>
    public string AdvisorInfo { get; set; }

    /// <summary>
    /// Text auf dem Button des Dialogs
    /// </summary>
    public string ButtonCaption { get; set; }

    public string ProductNameAndVersion
    {
      // Null parts become empty strings. For example "ViSi-Server", "11.1" and "r18343" give
      // "ViSi-Server 11.1  [r18343]", with two spaces before the bracket. Brackets are always
      // shown, even when the revision is empty.
      get { return $"{ProductName} {ProductVersion}  [{SVNRevision}]"; }
    }

    public string ThirdPartyText
    {
      // Joins the heading and the value with a plain "\n" rather than Environment.NewLine. If both
      // are empty, the result is a lone line break.
      get { return $"{ThirdPartyHeading}\n{ThirdPartyValue}"; }
    }
  }
}
