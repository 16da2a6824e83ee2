using System;
using System.IO;
using System.Linq;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Database;
using Daldevik.Utility;
using Xunit;

namespace Daldevik.Tests.Core
{
    /// <summary>A project file opened as MainPageViewModel.OpenFile opens it; closed and deleted on Dispose.</summary>
    internal sealed class TempProject : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".mx");

        public TempProject()
        {
            Globals.DBManager = new SQLManager();
            Globals.DBManager.SetupConnection(Path);
            Globals.DBManager.SetupTables(typeof(Issue), typeof(PdfDocument), typeof(PdfPage), typeof(SnapShot));
        }

        public void Dispose()
        {
            Globals.DBManager.Dispose();
            Globals.DBManager = null;
            File.Delete(Path);
        }
    }

    public class ProjectDatabaseTests
    {
        [Fact]
        public void SavesUpdatesSoftDeletesAndFindsChildrenByForeignKey()
        {
            using (new TempProject())
            {
                var db = Globals.DBManager;
                var issue = new Issue { Name = "Issue", Code = "1", AnnotID = "A1" };
                db.Insert(issue);
                var first = new SnapShot { Name = "View 1", Code = "S1", Comment = "first" };
                var second = new SnapShot { Name = "View 2", Code = "S2" };
                Assert.Equal(Severity.AllGood, first.Save().GetSeverity());
                second.Save();
                issue.AddChild(first);
                issue.AddChild(second);
                first.Comment = "changed";
                first.Save();

                Assert.Equal(new[] { "changed", null }, issue.GetChildren<SnapShot>().Select(o => o.Comment));
                Assert.Equal(2, db.Count<SnapShot>(issue));
                Assert.Empty(new Issue { Id = issue.Id + 1 }.GetChildren<SnapShot>());

                second.Delete();
                Assert.Equal(first.Id, issue.GetChildren<SnapShot>().Single().Id);
                Assert.Equal(1, db.Count<SnapShot>(issue));
                Assert.False(second.Exists());
                // Read by Id, a soft-deleted row is still there.
                Assert.True(db.GetModel<SnapShot>(second.Id).DeletionFlag);
            }
        }

        [Fact]
        public void InvalidNamesStillSaveAndUndefinedRowsAreErasedOnDelete()
        {
            using (new TempProject())
            {
                var nameless = new SnapShot();
                var result = nameless.Save();
                Assert.Equal(Severity.NotAllowed, result.GetSeverity());
                Assert.Equal("SnapShot: Missing Name\r\nSnapShot: Missing Code", result.GetMessage(Severity.NotAllowed));
                Assert.True(nameless.Exists());

                var undefined = new SnapShot { Name = "UNDEFINED view", Code = "S" };
                undefined.Save();
                undefined.Delete();
                Assert.Null(Globals.DBManager.GetModel<SnapShot>(undefined.Id));
            }
        }

        [Fact]
        public void QueryConditionTextQuotesValuesAndMatches()
        {
            var qc = new SQLManager.QueryCondition { SearchTable = typeof(SnapShot), Parent = new Issue { Id = 7 }, StartIndex = 20, Count = 10 };
            qc.Condition.AndExact("Comment", " it's ");
            qc.Condition.AndExact("Comment", "it's");
            qc.Condition.ORString("Name", "a");
            qc.Order("Id desc");
            Assert.Equal("Select * from SnapShot  where (Name = 'a' collate nocase) and (Comment = 'it''s' and FKey_Issue = '7' and SnapShot.DeletionFlag = '0') limit 20,10  Order by Id desc", qc.ExtractSearchCondition());

            using (new TempProject())
            {
                var db = Globals.DBManager;
                new SnapShot { Name = "Door", Code = "1", Comment = "it's open" }.Save();
                new SnapShot { Name = "door", Code = "2", Comment = "x' or '1'='1" }.Save();
                var byName = new SQLManager.QueryCondition();
                byName.Condition.And("Name", "DOOR");
                Assert.Equal(2, db.Count<SnapShot>(byName));
                var injected = new SQLManager.QueryCondition();
                injected.Condition.AndExact("Comment", "x' or '1'='1");
                Assert.Equal("2", db.GetModels<SnapShot>(injected).Single().Code);
            }
        }
    }
}
