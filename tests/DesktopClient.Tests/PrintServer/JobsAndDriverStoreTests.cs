using System.Security.Cryptography;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using PrinterDriverCore.Models;
using Sellerex.Algorithm;

namespace DesktopClient.Tests.PrintServer;

[Collection(PrintServerCollection.Name)]
public class JobsAndDriverStoreTests(PrintServerFixture f)
{
    [Fact]
    public async Task Jobs_AreListedForTheirOwner_Released_AndDeleted()
    {
        await f.SignInAsync();
        var jobs = (await f.Api.GetJobs()).Jobs;
        Assert.Contains(jobs, j => j is { Id: 102, Name: "Letter.docx", PageCount: 2 });
        Assert.DoesNotContain(jobs, j => j.Id == 103);

        Assert.Null(await f.Api.PrintJobs([102], null, null));
        Assert.DoesNotContain((await f.Api.GetJobs()).Jobs, j => j.Id == 102);

        await f.Api.DeleteJobs([103]);
        await f.SignInAsync("9876543210");
        Assert.Empty((await f.Api.GetJobs()).Jobs);
    }

    [Fact]
    public async Task ScriptQuestion_IsAnswered_ThenTheJobIsReleased()
    {
        await f.SignInAsync();

        var script = Assert.Single((await f.Api.PrintJobs([101], null, null))!.Scripts);
        var question = Assert.Single(script.FieldSets);
        Assert.Equal((101, "q1", "code"), (script.JobId, question.Id, question.Fields.Single().Id));
        question.Fields[0].Value = "MKT-01";

        Assert.Null(await f.Api.AnswerQuestions(101, script.FieldSets.Answers));
        Assert.DoesNotContain((await f.Api.GetJobs()).Jobs, j => j.Id == 101);
    }

    [Fact]
    public async Task DriverPackage_UploadedWithItsHash_IsDownloadedByIt()
    {
        await f.SignInAsync();
        var content = RandomNumberGenerator.GetBytes(4096);
        var hash = new HashValue("sha256", Convert.ToHexString(SHA256.HashData(content)));
        var path = Path.GetTempFileName();

        await f.Api.UploadDriver(new Package(PortType.Ipp, "windows-x64", hash, new Version(1, 2)), new MemoryStream(content));
        await using (var saveTo = new FileStream(path, FileMode.Create))
        {
            await f.Api.DownloadFileFromDriverStore(hash, saveTo);
        }

        Assert.Equal(content, await File.ReadAllBytesAsync(path));
        File.Delete(path);
    }
}
