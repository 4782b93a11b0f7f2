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
        Assert.Equal("El archivo solicitado no existe.", Assert.Throws<Exception>(() => Utils.GetFileFromBD("no-existe")).Message);
    }

    [Fact]
    public void GetFileFromBD_DownloadsTheBlobThatTheRowNames()
    {
        var container = Microsoft.WindowsAzure.Storage.CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("archivos");
        container.CreateIfNotExists();
        string name = Guid.NewGuid().ToString("N") + ".txt";
        var content = Encoding.UTF8.GetBytes("desde el blob");
        container.GetBlockBlobReference(name).UploadFromByteArray(content, 0, content.Length);
        var file = Utils.GetFileFromBD(Store("blob.txt", null, "archivos/" + name));
        Assert.Equal("blob.txt", file.nombre_archivo);
        Assert.Equal(content, file.archivo_byte);
    }

    [Fact]
    public void GetFileBytesFromBD_GivesTheStoredBytes()
    {
        var content = new byte[] { 0, 1, 2, 255 };
        Assert.Equal(content, Utils.GetFileBytesFromBD(Store("bytes.bin", content)));
    }

    [Fact]
    public void ReadExcelFromDB_GivesARowPerLineUnderTheHeader()
    {
        var stream = new MemoryStream();
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.AddWorksheet("Hoja1");
            sheet.Cell(1, 1).Value = "NOMBRE ";
            sheet.Cell(1, 2).Value = "EDAD";
            sheet.Cell(2, 1).Value = "Ana";
            sheet.Cell(2, 2).Value = 30;
            sheet.Cell(3, 1).Value = "Luis";
            sheet.Cell(3, 2).Value = 41;
            workbook.SaveAs(stream);
        }
        var rows = Utils.ReadExcelFromDB(Store("datos.xlsx", stream.ToArray()));
        Assert.Equal(new[] { "Ana|30", "Luis|41" }, rows.Select(r => r["NOMBRE"] + "|" + r["EDAD"]));
    }
}
