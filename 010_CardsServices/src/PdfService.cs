/*
 * Both overloads post to SavePDF with the name as the last path segment and report only whether
 * the response status was successful. The stream overload sends its body as application/pdf.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

namespace Cards.Services;

/// <summary>
/// Posts PDFs to the SavePDF endpoint, sending the access token.
/// </summary>
public class PdfService : BaseHttpService2 {
  readonly string SavePDFConnection = BaseURL + "SavePDF";

  public PdfService(ITokenProviderFactory factory, ILocator loc)
      : base(factory, loc, standardScope: true) {
  }

  public async Task<bool> SavePdf(string name, Stream pdf) {
    var url = BuildUrl(name);
    var response = await PostStreamAsync(url, pdf, "application/pdf");

    return response.IsSuccessStatusCode;
  }

  public async Task<bool> SavePdf(string name, byte[] pdf) {
    var url = BuildUrl(name);
    var response = await PostBytesAsync(url, pdf);

    return response.IsSuccessStatusCode;
  }

  /// <summary>
  /// The name is appended as given, so "a.pdf" yields BaseURL followed by "SavePDF/a.pdf".
  /// </summary>
  public string BuildUrl(string name) => $"{SavePDFConnection}/{name}";
}
