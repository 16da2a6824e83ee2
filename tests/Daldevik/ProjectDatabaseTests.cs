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
            Assert.Equal("Select * from SnapShot  where (Name = 'a' collate nocase) and (Comment = 'it''s' and FKey_Issue = '7' and SnapShot.DeletionFlag = '0')  Order by Id desc limit 20,10", qc.ExtractSearchCondition());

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

        [Fact]
        public void LimitedOrderedDistinctAndTopQueriesKeepToTheirRows()
        {
            using (new TempProject())
            {
                var db = Globals.DBManager;
                var first = new Issue { Name = "First", Code = "1", AnnotID = "A1" };
                var second = new Issue { Name = "Second", Code = "2", AnnotID = "A2" };
                db.Insert(first);
                db.Insert(second);
                var shots = new[] { "Door", "Door", "Wall" }.Select(o => new SnapShot { Name = o, Code = "S" }).ToList();
                shots.ForEach(o => o.Save());
                first.AddChild(shots[0]);
                first.AddChild(shots[1]);
                second.AddChild(shots[2]);

                var newest = new SQLManager.QueryCondition { Count = 1 };
                newest.Order("Id desc");
                Assert.Equal(shots[2].Id, db.GetModels<SnapShot>(newest).Single().Id);
                var names = new SQLManager.QueryCondition();
                names.AddDistinct("Name");
                Assert.Equal(2, db.Count<SnapShot>(names));
                // The table's highest Id belongs to the second issue; then the first's highest is deleted.
                Assert.Equal(shots[1].Id, db.GetMaximumModel<SnapShot>(first, "Id").Id);
                shots[1].Delete();
                Assert.Equal(shots[0].Id, db.GetMaximumModel<SnapShot>(first, "Id").Id);
            }
        }

        [Fact]
        public void FailedActionsRollBackAndWritesStoreTypedValuesOnTheGivenConnection()
        {
            using (new TempProject())
            {
                var db = Globals.DBManager;
                var result = db.RunInTransaction("Import", () =>
                {
                    new SnapShot { Name = "Half", Code = "H" }.Save();
                    return new ValidationResult(Severity.NotAllowed);
                });
                Assert.Equal(Severity.NotAllowed, result.GetSeverity());
                Assert.Empty(db.GetModels<SnapShot>());

                var shot = new SnapShot { Name = "View", Code = "S" };
                shot.Save();
                db.Update(shot, nameof(SnapShot.DeletionFlag), true);
                Assert.True(db.GetModel<SnapShot>(shot.Id).DeletionFlag);

                var otherPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mx");
                var other = new SQLManager();
                other.SetupConnection(otherPath);
                other.SetupTables(typeof(SnapShot));
                var elsewhere = new SnapShot { Name = "Elsewhere", Code = "E" };
                other.Insert(elsewhere);
                db.Delete(typeof(SnapShot), $"Id = {elsewhere.Id}", other.sq);
                Assert.Empty(other.GetModels<SnapShot>());
                Assert.NotNull(db.GetModel<SnapShot>(shot.Id));
                other.Dispose();
                File.Delete(otherPath);
            }
        }
    }
}
