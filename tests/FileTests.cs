/*
 * Tests the file helpers of Utils on the W_ARCHIVO table, reached through the SRVSQL_FILE
 * connection. Store inserts a row under a fresh 32-digit code and returns that code, which each
 * test passes to the helper it checks; StoreSheet first builds an .xlsx workbook in memory with
 * ClosedXML. The blob test also needs the Azure storage emulator, whose development account holds
 * the blob that the row names.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using domain.client;
using domain.client.Helper;
using Xunit;

public class FileTests
{
    public FileTests() { Host.NewRequest(); }

    /// <summary>
    /// content and urlBlob go in as given, so a row can hold bytes, or a blob address with null
    /// bytes.
    /// </summary>
    private static string Store(string name, byte[] content, string urlBlob = null)
    {
        string code = Guid.NewGuid().ToString("N");
        var petition = new ClientRequest.Petition() { type = 1, table = "W_ARCHIVO" };
        petition.add_item("C_ARCHIVO", code);
        petition.add_item("NOMBRE_ARCHIVO", name);
        petition.add_item("ARCHIVO", content);
        petition.add_item("URL_BLOB", urlBlob);
        var request = new ClientRequest() { connectTo = "SRVSQL_FILE", petitions = { petition } };
        request.Execute();
        Assert.Empty(request.errores);
        return code;
    }

    [Fact]
    public void GetFileFromBD_ReadsTheFileOfTheRow_AndRefusesAMissingCode()
    {
        var content = Encoding.UTF8.GetBytes("hola");
        var file = Utils.GetFileFromBD(Store("hola.txt", content));
        Assert.Equal("hola.txt", file.nombre_archivo);
        Assert.Equal(content, file.archivo_byte);
        // A code with no row throws a plain Exception with this message.
        Assert.Equal("El archivo solicitado no existe.", Assert.Throws<Exception>(() => Utils.GetFileFromBD("no-existe")).Message);
    }

    [Fact]
    public void GetFileFromBD_DownloadsTheBlobThatTheRowNames()
    {
        // The development storage account points at the local emulator, which must be running; the
        // container is created on first use.
        var container = Microsoft.WindowsAzure.Storage.CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("archivos");
        container.CreateIfNotExists();
        string name = Guid.NewGuid().ToString("N") + ".txt";
        var content = Encoding.UTF8.GetBytes("desde el blob");
        container.GetBlockBlobReference(name).UploadFromByteArray(content, 0, content.Length);
        // The row holds no bytes, only the relative address container/blob, which is resolved
        // against the account's blob endpoint, so the bytes read back come from the blob.
        var file = Utils.GetFileFromBD(Store("blob.txt", null, "archivos/" + name));
        Assert.Equal("blob.txt", file.nombre_archivo);
        Assert.Equal(content, file.archivo_byte);
    }

    [Fact]
    public void GetFileBytesFromBD_GivesTheStoredBytes()
    {
        // 0 and 255 check that the bytes come back unchanged, with no text decoding.
        var content = new byte[] { 0, 1, 2, 255 };
        Assert.Equal(content, Utils.GetFileBytesFromBD(Store("bytes.bin", content)));
    }

    private static string StoreSheet(params object[][] rows)
    {
        var stream = new MemoryStream();
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.AddWorksheet("Hoja1");
            for (int r = 0; r < rows.Length; r++)
            {
                // Cells are numbered from 1, so rows[r][c] goes to row r + 1, column c + 1; a null
                // leaves the cell blank.
                for (int c = 0; c < rows[r].Length; c++) { if (rows[r][c] != null) { sheet.Cell(r + 1, c + 1).Value = rows[r][c]; } }
            }
            workbook.SaveAs(stream);
        }
        // ToArray gives the saved bytes even if saving closed the stream.
        return Store("datos.xlsx", stream.ToArray());
    }

    [Fact]
    public void ReadExcelFromDB_GivesARowPerLineUnderTheHeader_KeepsAHeaderlessColumn_AndFailsOnADuplicateHeader()
    {
        // The header 'NOMBRE ', with its trailing space, is read as the key NOMBRE, and each line
        // under the header gives one row.
        var rows = Utils.ReadExcelFromDB(StoreSheet(new object[] { "NOMBRE ", "EDAD" }, new object[] { "Ana", 30 }, new object[] { "Luis", 41 }));
        Assert.Equal(new[] { "Ana|30", "Luis|41" }, rows.Select(r => r["NOMBRE"] + "|" + r["EDAD"]));
        // A blank header cell still keeps its column, under the key "".
        var row = Assert.Single(Utils.ReadExcelFromDB(StoreSheet(new object[] { "A", null, "C" }, new object[] { "a", "b", "c" })));
        Assert.Equal(new[] { "a", "b", "c" }, new[] { row["A"], row[""], row["C"] });
        string code = StoreSheet(new object[] { "NOMBRE", "NOMBRE" }, new object[] { "Ana", "Luis" });
        // Two headers with the same name throw an ArgumentException.
        Assert.Throws<ArgumentException>(() => Utils.ReadExcelFromDB(code));
    }
}
