// Stand-in for the portal's invoice server: renders an invoice as a minimal one-page PDF 1.4, written by hand.
using System.Globalization;
using System.Text;

namespace Lorlaren.Billing.Server;

public static class InvoicePdf
{
    public static byte[] Render(Invoice invoice)
    {
        // Text strings in ( ) with \ ( ) escaped; Helvetica with WinAnsiEncoding, written as Latin-1 bytes (é, è, É print).
        static string Text(string s) => "(" + s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj";
        var lines = new[]
        {
            $"Date: {invoice.InvoiceDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)}",
            $"Account: {invoice.Account}",
            $"Case number: {invoice.CaseNumber}",
            $"Case identifier: {invoice.CaseIdentifier}",
            $"Practitioner: {invoice.PractitionerName}",
        };
        var content = $"BT /F1 20 Tf 72 760 Td {Text($"Invoice {invoice.InvoiceNumber}")} /F1 12 Tf 0 -40 Td "
                      + string.Join(" 0 -20 Td ", lines.Select(Text)) + " ET";
        var latin1 = Encoding.Latin1;
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            $"<< /Length {latin1.GetByteCount(content)} >>\nstream\n{content}\nendstream",
        ];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var n = 0; n < objects.Length; n++)
        {
            offsets.Add(latin1.GetByteCount(pdf.ToString()));
            pdf.Append($"{n + 1} 0 obj\n{objects[n]}\nendobj\n");
        }
        var xref = latin1.GetByteCount(pdf.ToString());
        // Each cross-reference entry is exactly 20 bytes: 10-digit offset, 5-digit generation, n/f, space, newline.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return latin1.GetBytes(pdf.ToString());
    }
}
