/*
 * Checks the local SQLite repositories directly, each test on a fresh database in its own
 * temporary folder. The constructor creates every entity table on one connection that the
 * repositories under test share, and Dispose closes it and deletes the folder. Set builds a set
 * with one word per given text, Favorite inserts a favourite straight into its table without
 * FavoriteRepository, and Words reads a set's Polish values sorted, so assertions do not depend on
 * storage order. Tests seed rows through the repositories, then check filtering, cascading
 * deletes, per-user syncing through UpdateAll and version-driven updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Repository;
using SQLite;
using Xunit;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Tests
{
    /// <summary>The repositories' rules, each test on its own SQLite file in a temporary folder.</summary>
    public sealed class RepositoryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and
        /// database file.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("melrivik-db-").FullName;
        private readonly SQLiteConnection _db;
        /// <summary>
        /// Two owners, so every query can be checked to leave the other user's rows alone.
        /// </summary>
        private readonly Guid _user = Guid.NewGuid(), _other = Guid.NewGuid();

        public RepositoryTests()
        {
            // All tables exist before a test runs, since a repository may touch tables beyond its
            // own, such as favourites when a set is deleted.
            _db = new SQLiteConnection(Path.Combine(_folder, "test.db3"));
            _db.CreateTable<CategoryEntity>();
            _db.CreateTable<SetEntity>();
            _db.CreateTable<WordEntity>();
            _db.CreateTable<LevelResultEntity>();
            _db.CreateTable<FavoriteEntity>();
            _db.CreateTable<FolderEntity>();
            _db.CreateTable<LanguageEntity>();
        }

        public void Dispose()
        {
            // The connection is closed before the folder is deleted, so the database file is no
            // longer held open.
            _db.Close();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// words is params, so one text can be passed bare and several as an array; each word gets
        /// the set's id and the same text in both languages.
        /// </summary>
        private static SetEntity Set(string name, Guid user, SetType type = SetType.User, Guid? folder = null, Guid category = default, long version = 0, params string[] words)
        {
            var set = new SetEntity { Id = Guid.NewGuid(), Name = name, UserId = user, Type = type, FolderId = folder, CategoryId = category, Version = version };
            set.Words = words.Select(w => new WordEntity { Id = Guid.NewGuid(), SetId = set.Id, PolishValue = w, EnglishValue = w }).ToList();
            return set;
        }

        private FavoriteEntity Favorite(Guid item, Guid user)
        {
            var favorite = new FavoriteEntity { Id = Guid.NewGuid(), ItemId = item, UserId = user };
            _db.Insert(favorite);
            return favorite;
        }

        /// <summary>
        /// ToList runs the filter in the database before the projection and sorting happen in
        /// memory.
        /// </summary>
        private List<string> Words(Guid setId) => _db.Table<WordEntity>().Where(w => w.SetId == setId).ToList().Select(w => w.PolishValue).OrderBy(w => w).ToList();

        [Fact]
        public async Task SetRepository_QueriesFilterByOwnerTypeFolderAndCategory()
        {
            var repo = new SetRepository(_db);
            var category = Guid.NewGuid();
            var folder = Guid.NewGuid();
            var b = Set("b", _user, words: new[] { "kot", "pies" });
            var a = Set("a", _user, folder: folder, words: "dom");
            var foreign = Set("c", _other);
            var app2 = Set("z", Guid.Empty, SetType.Application, category: category);
            var app1 = Set("y", Guid.Empty, SetType.Application, category: category);
            var userInCategory = Set("x", _user, category: category);
            foreach (var set in new[] { b, a, foreign, app2, app1, userInCategory })
                Assert.True(await repo.Add(set, includeWords: true));

            // GetAll returns only the user's own sets, in name order and whatever their category,
            // leaving out the other user's and the application sets.
            Assert.Equal(new[] { "a", "b", "x" }, (await repo.GetAll(_user)).Select(s => s.Name));
            // GetAll loads words too: "a", first by name, carries its one word.
            Assert.Equal(new[] { "dom" }, (await repo.GetAll(_user)).First().Words.Select(w => w.PolishValue));
            // withoutFolders drops "a", the only set in a folder.
            Assert.Equal(new[] { "b", "x" }, (await repo.GetAll(_user, withoutFolders: true)).Select(s => s.Name));
            Assert.Equal(new[] { "a" }, (await repo.GetAllByFolderId(folder)).Select(s => s.Name));
            // By category, GetAllById returns only the application sets y and z, although the
            // user's "x" shares the category.
            Assert.Equal(new[] { "y", "z" }, (await repo.GetAllById(category)).ToList().Select(s => s.Name));
            // Lookup by a list of ids ignores the owner, so the other user's "c" comes back.
            Assert.Equal(new[] { "a", "c" }, (await repo.GetAll(new List<Guid> { foreign.Id, a.Id })).ToList().Select(s => s.Name));
            Assert.Equal("b", (await repo.Get(b.Id)).Name);
            // An unknown id gives null rather than throwing.
            Assert.Null(await repo.Get(Guid.NewGuid()));
        }

        [Fact]
        public async Task SetRepository_ChangesKeepWordsAndFavouritesInStep()
        {
            var repo = new SetRepository(_db);
            var set = Set("zestaw", _user, words: new[] { "kot", "pies" });
            Assert.True(await repo.Add(set, includeWords: true));

            // Update with words: removed words go, kept ones are updated, new ones are added.
            set.Name = "nowy";
            // The second word is renamed and the first removed, so "kot" goes, "pies" becomes
            // "pies2" and "ryba" is added.
            set.Words[1].PolishValue = "pies2";
            set.Words.RemoveAt(0);
            set.Words.Add(new WordEntity { Id = Guid.NewGuid(), SetId = set.Id, PolishValue = "ryba" });
            Assert.True(await repo.Update(set, updateWords: true));
            Assert.Equal("nowy", (await repo.Get(set.Id)).Name);
            Assert.Equal(new[] { "pies2", "ryba" }, Words(set.Id));

            // UpdateAll inserts new sets with their words and leaves sets present on both sides alone.
            var added = Set("dodany", _user, words: "mysz");
            // stale shares the stored set's id under another name, to show that UpdateAll does not
            // overwrite a set it already holds.
            var stale = new SetEntity { Id = set.Id, Name = "stara", UserId = _user, Type = SetType.User, Words = new List<WordEntity>() };
            Assert.True(await repo.UpdateAll(new List<SetEntity> { stale, added }, _user));
            Assert.Equal("nowy", (await repo.Get(set.Id)).Name);
            Assert.Equal(new[] { "mysz" }, Words(added.Id));

            // Delete removes the words and this user's favourite, keeps another user's favourite.
            Favorite(set.Id, _user);
            var othersFavorite = Favorite(set.Id, _other);
            // The delete takes the words and the tester's favourite, while the other user's
            // favourite of the same set stays.
            Assert.True(await repo.Delete(set.Id, _user));
            Assert.Null(await repo.Get(set.Id));
            Assert.Empty(Words(set.Id));
            Assert.Equal(new[] { othersFavorite.Id }, _db.Table<FavoriteEntity>().ToList().Select(f => f.Id));
            // An unknown id returns false.
            Assert.False(await repo.Delete(Guid.NewGuid(), _user));

            // A course set is not the user's to delete: it keeps its words.
            var course = Set("kurs", Guid.Empty, SetType.Application, words: "dom");
            Assert.True(await repo.Add(course, includeWords: true));
            // An application set is refused for a user: Delete returns false and the word stays.
            Assert.False(await repo.Delete(course.Id, _user));
            Assert.Equal(new[] { "dom" }, Words(course.Id));
        }

        [Fact]
        public async Task CategoryRepository_DeleteTakesItsSetsEvenWithoutWords()
        {
            var repo = new CategoryRepository(_db);
            var category = new CategoryEntity { Id = Guid.NewGuid(), Name = "k" };
            var other = new CategoryEntity { Id = Guid.NewGuid(), Name = "inna" };
            _db.Insert(category);
            _db.Insert(other);
            var sets = new SetRepository(_db);
            // empty has no words, so the cascade must reach its set without finding any words.
            var empty = Set("pusty", Guid.Empty, SetType.Application, category: category.Id);
            var full = Set("pełny", Guid.Empty, SetType.Application, category: category.Id, words: "kot");
            var kept = Set("inny", Guid.Empty, SetType.Application, category: other.Id, words: "pies");
            foreach (var set in new[] { empty, full, kept })
                Assert.True(await sets.Add(set, includeWords: true));

            // Deleting the category removes both its sets and the full set's word; the other
            // category's set and word remain.
            Assert.True(await repo.Delete(category.Id));
            Assert.Null(_db.Find<CategoryEntity>(category.Id));
            Assert.Equal(new[] { kept.Id }, _db.Table<SetEntity>().ToList().Select(s => s.Id));
            Assert.Equal(new[] { "pies" }, _db.Table<WordEntity>().ToList().Select(w => w.PolishValue));
        }

        [Fact]
        public async Task FolderRepository_SyncsPerUserAndDeletesFolderContents()
        {
            var repo = new FolderRepository(_db);
            var sets = new SetRepository(_db);
            var folder = new FolderEntity { Id = Guid.NewGuid(), UserId = _user, Name = "f" };
            var gone = new FolderEntity { Id = Guid.NewGuid(), UserId = _user, Name = "g" };
            var foreign = new FolderEntity { Id = Guid.NewGuid(), UserId = _other, Name = "o" };
            Assert.True(await repo.Add(folder));
            Assert.True(await repo.Add(gone));
            Assert.True(await repo.Add(foreign));

            var added = new FolderEntity { Id = Guid.NewGuid(), UserId = _user, Name = "n" };
            // UpdateAll for _user keeps the listed folder, inserts the new one and removes "g",
            // which the list leaves out; the other user's folder is untouched.
            Assert.True(await repo.UpdateAll(new List<FolderEntity> { folder, added }, _user));
            Assert.Equal(new[] { "f", "n" }, (await repo.GetAll(_user)).Select(f => f.Name).OrderBy(n => n));
            Assert.Single(await repo.GetAll(_other));

            folder.Name = "f2";
            Assert.True(await repo.Update(folder));
            var inFolder = Set("w", _user, folder: folder.Id, words: "kot");
            var loose = Set("l", _user, words: "pies");
            // The second argument is includeWords, so both sets are stored with their words.
            await sets.Add(inFolder, true);
            await sets.Add(loose, true);
            // includeSets fills each folder's Sets with only the sets inside it, so the loose set
            // is not included.
            var included = (await repo.GetAll(_user, includeSets: true)).Single(f => f.Id == folder.Id);
            Assert.Equal("f2", included.Name);
            Assert.Equal(new[] { inFolder.Id }, included.Sets.Select(s => s.Id));

            // Delete takes the folder's sets, their words and this user's favourites of them.
            Favorite(inFolder.Id, _user);
            var othersFavorite = Favorite(inFolder.Id, _other);
            // Deleting the folder takes its set, that set's words and the tester's favourite,
            // while the loose set and the other user's favourite survive.
            Assert.True(await repo.Delete(folder.Id, _user));
            Assert.DoesNotContain(await repo.GetAll(_user), f => f.Id == folder.Id);
            Assert.Null(await sets.Get(inFolder.Id));
            Assert.Empty(Words(inFolder.Id));
            Assert.Equal(new[] { "pies" }, Words(loose.Id));
            Assert.Equal(new[] { othersFavorite.Id }, _db.Table<FavoriteEntity>().ToList().Select(f => f.Id));
            Assert.False(await repo.Delete(Guid.NewGuid(), _user));
        }

        [Fact]
        public async Task LevelResultRepository_SelectsByDaySetAndSendStateAndSyncs()
        {
            var repo = new LevelResultRepository(_db);
            var setId = Guid.NewGuid();
            // Builds a result on the shared setId, owned by the tester unless another user is
            // given; SendDate stays null when sent is omitted.
            LevelResultEntity Result(DateTime date, LearnType type = LearnType.Quiz, float result = 0, Guid? user = null, DateTime? sent = null)
                => new LevelResultEntity { Id = Guid.NewGuid(), SetId = setId, UserId = user ?? _user, Date = date, LearnType = type, Result = result, SendDate = sent };
            var day = new DateTime(2024, 3, 10);
            var morning = Result(day.AddHours(8), LearnType.Quiz, 0.5f);
            var evening = Result(day.AddHours(22), LearnType.Quiz, 0.9f, sent: day);
            var nextDay = Result(day.AddDays(1).AddHours(12), LearnType.Listen, 0.3f);
            var earlier = Result(day.AddDays(-3), LearnType.Listen, 0.7f, sent: day);
            var foreign = Result(day.AddHours(9), user: _other);
            foreach (var r in new[] { morning, evening, nextDay, earlier, foreign })
                Assert.True(await repo.Add(r));

            // A single date selects that whole day: the 15:00 query finds the 08:00 and 22:00
            // results but not the other user's 09:00 one.
            Assert.Equal(new[] { morning.Id, evening.Id }.OrderBy(x => x), (await repo.GetByDate(day.AddHours(15), _user)).Select(r => r.Id).OrderBy(x => x));
            // The range's end counts to the end of its day.
            Assert.Equal(new[] { morning.Id, evening.Id, nextDay.Id }.OrderBy(x => x), (await repo.GetByDate(day, day.AddDays(1), _user)).Select(r => r.Id).OrderBy(x => x));
            // Best result per learn type.
            Assert.Equal(new[] { evening.Id, earlier.Id }, (await repo.GetBySetId(setId, _user)).Select(r => r.Id));
            // With a count of 2, GetManyBySetId gives the two newest results, newest first:
            // nextDay at noon the following day, then evening at 22:00.
            Assert.Equal(new[] { nextDay.Id, evening.Id }, (await repo.GetManyBySetId(setId, _user, 2)).Select(r => r.Id));
            // Only the rows with no SendDate, morning and nextDay, are waiting to be sent.
            Assert.Equal(new[] { morning.Id, nextDay.Id }.OrderBy(x => x), (await repo.GetAllWithoutSendDate(_user)).Select(r => r.Id).OrderBy(x => x));
            // The start date is the earliest result's date, three days before day.
            Assert.Equal(earlier.Date, await repo.GetStartDate(_user));

            // UpdateAll copies only SendDate onto stored rows, deletes unlisted rows, inserts new ones.
            var sentCopy = Result(day.AddYears(-1), sent: day.AddDays(5));
            // sentCopy takes morning's id but a different date, to show that UpdateAll copies only
            // SendDate.
            sentCopy.Id = morning.Id;
            var added = Result(day.AddDays(2));
            Assert.True(await repo.UpdateAll(new List<LevelResultEntity> { sentCopy, added }, _user));
            var stored = await repo.GetAll(_user);
            // evening, nextDay and earlier are gone because they were not listed, and added is
            // new.
            Assert.Equal(new[] { morning.Id, added.Id }.OrderBy(x => x), stored.Select(r => r.Id).OrderBy(x => x));
            var updated = stored.Single(r => r.Id == morning.Id);
            Assert.Equal(day.AddDays(5), updated.SendDate);
            Assert.Equal(morning.Date, updated.Date);
            // The other user's result survives the tester's sync.
            Assert.Single(await repo.GetAll(_other));
        }

        [Fact]
        public async Task LanguageRepository_UpdateFollowsVersions()
        {
            var repo = new LanguageRepository(_db);
            // Builds a category with the given version and sets; its name "k" + version shows
            // which version was stored.
            CategoryEntity Category(Guid id, long version, params SetEntity[] sets)
                => new CategoryEntity { Id = id, Name = "k" + version, Version = version, Sets = sets.ToList() };
            var catId = Guid.NewGuid();
            var droppedId = Guid.NewGuid();
            var dropped = Category(droppedId, 1, Set("d", Guid.Empty, SetType.Application, category: droppedId, words: "x"));
            var kept = Set("s", Guid.Empty, SetType.Application, category: catId, version: 1, words: new[] { "kot", "pies" });
            var removedSet = Set("r", Guid.Empty, SetType.Application, category: catId, version: 1, words: "ryba");
            // The first update stores both categories with their sets and words.
            Assert.True(await repo.Update(new LanguageEntity { Categories = new List<CategoryEntity> { Category(catId, 1, kept, removedSet), dropped } }));
            Assert.Equal(new[] { "kot", "pies" }, Words(kept.Id));
            Assert.Equal(2, _db.Table<CategoryEntity>().Count());

            // Same category version: changes below it are ignored.
            var renamed = Set("s2", Guid.Empty, SetType.Application, category: catId, version: 2, words: "inny");
            renamed.Id = kept.Id;
            // The category is still at version 1, so the set's higher version and new word are not
            // applied.
            Assert.True(await repo.Update(new LanguageEntity { Categories = new List<CategoryEntity> { Category(catId, 1, renamed), dropped } }));
            Assert.Equal("s", _db.Get<SetEntity>(kept.Id).Name);
            Assert.Equal(new[] { "kot", "pies" }, Words(kept.Id));

            // Higher versions: set and words updated (WordsCount from the words), a newer word
            // replaces its value, missing words, sets and categories go with their children.
            var cat = _db.Table<WordEntity>().First(w => w.PolishValue == "kot");
            var set2 = Set("s2", Guid.Empty, SetType.Application, category: catId, version: 2);
            set2.Id = kept.Id;
            // cat is the stored "kot" word; reusing its id with Version 1 replaces "kot" by
            // "kotek", "mysz" is new, and "pies", not listed, is removed.
            set2.Words = new List<WordEntity>
            {
                new WordEntity { Id = cat.Id, SetId = kept.Id, PolishValue = "kotek", Version = 1 },
                new WordEntity { Id = Guid.NewGuid(), SetId = kept.Id, PolishValue = "mysz" },
            };
            // Language and category both move to version 2; the dropped category and the set "r"
            // are left out, so they are deleted with their words.
            Assert.True(await repo.Update(new LanguageEntity { Version = 2, Categories = new List<CategoryEntity> { Category(catId, 2, set2) } }));
            Assert.Equal(2, _db.Table<LanguageEntity>().Single().Version);
            Assert.Equal("k2", _db.Get<CategoryEntity>(catId).Name);
            var stored = _db.Get<SetEntity>(kept.Id);
            Assert.Equal(("s2", 2), (stored.Name, stored.WordsCount));
            Assert.Equal(new[] { "kotek", "mysz" }, Words(kept.Id));
            Assert.Empty(Words(removedSet.Id));
            Assert.Null(_db.Find<SetEntity>(removedSet.Id));
            // Afterwards one category, one set and two words remain.
            Assert.Equal(1, _db.Table<CategoryEntity>().Count());
            Assert.Equal(1, _db.Table<SetEntity>().Count());
            Assert.Equal(2, _db.Table<WordEntity>().Count());
        }

        [Fact]
        public async Task FavoriteRepository_SyncsPerUserAndDeletesByItem()
        {
            var repo = new FavoriteRepository(_db);
            var item = Guid.NewGuid();
            var kept = new FavoriteEntity { Id = Guid.NewGuid(), ItemId = item, UserId = _user };
            var gone = new FavoriteEntity { Id = Guid.NewGuid(), ItemId = Guid.NewGuid(), UserId = _user };
            // The other user's favourite of the same item is inserted directly, so the test can
            // later check that only the tester's is deleted.
            var foreign = Favorite(item, _other);
            Assert.True(await repo.Add(kept));
            Assert.True(await repo.Add(gone));

            var added = new FavoriteEntity { Id = Guid.NewGuid(), ItemId = Guid.NewGuid(), UserId = _user };
            // UpdateAll keeps and adds the listed favourites and removes "gone", which the list
            // leaves out.
            Assert.True(await repo.UpdateAll(new List<FavoriteEntity> { kept, added }, _user));
            Assert.Equal(new[] { kept.Id, added.Id }.OrderBy(x => x), (await repo.GetAll(_user)).Select(f => f.Id).OrderBy(x => x));
            Assert.True(await repo.IsFavorite(added.ItemId, _user));
            Assert.False(await repo.IsFavorite(gone.ItemId, _user));

            // Delete works by item id and owner: the tester's favourite goes, the other user's
            // stays, and a repeat finds nothing and returns false.
            Assert.True(await repo.Delete(item, _user));
            Assert.False(await repo.IsFavorite(item, _user));
            Assert.True(await repo.IsFavorite(item, _other));
            Assert.False(await repo.Delete(item, _user));
        }
    }
}
