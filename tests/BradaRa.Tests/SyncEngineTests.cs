/*
 * Tests folder synchronisation. SyncEngine.Estimate compares an origin tree with a destination
 * tree and returns SyncData items for the files and folders to create, update or, in mirror mode,
 * delete. EstimateAndSync applies the items directly, while SyncWithThread applies them on a
 * background thread and reports start, progress, end and error through events. The constructor
 * builds the same two trees for every test.
 */
using BradaRa.Client.Models;
using Xunit;

namespace BradaRa.Tests;

public class SyncEngineTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;
    private readonly string _origin;
    private readonly string _destination;

    public SyncEngineTests()
    {
        _origin = Path.Combine(_dir, "origin");
        _destination = Path.Combine(_dir, "destination");
        Write(_origin, "Light/2024/a.fit", "aaaa");
        Write(_origin, "Light/2024/b.fit", "bbbb");
        Write(_origin, "Bias/c.fit", "cc");
        // This b.fit differs in content and size from the origin copy, so it counts as an update.
        // extra.fit and the Old folder exist only at the destination.
        Write(_destination, "Light/2024/b.fit", "old");
        Write(_destination, "Light/2024/extra.fit", "x");
        Write(_destination, "Old/d.fit", "d");
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Parent folders are created first, so any nested relative path can be written.
    /// </summary>
    private static void Write(string root, string name, string text)
    {
        string file = Path.Combine(root, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    private string Destination(string name) => Path.Combine(_destination, name);

    [Fact]
    public void AdditiveSyncCopiesNewAndChangedFilesAndKeepsExtraOnes()
    {
        SyncEngine engine = new SyncEngine();
        // false selects additive mode, in which nothing is marked for deletion.
        List<SyncData> items = engine.Estimate(_origin, _destination, false);

        Assert.Equal(SyncStatus.Update, items.Single(p => p.PathOrigin.EndsWith("b.fit")).Status);
        Assert.Equal(SyncStatus.New, items.Single(p => p.PathOrigin.EndsWith("a.fit")).Status);
        // A folder missing at the destination gets its own New item, flagged IsDirectory.
        Assert.Contains(items, p => p.IsDirectory && p.Status == SyncStatus.New && p.PathDestination == Destination("Bias"));
        Assert.DoesNotContain(items, p => p.Status == SyncStatus.Delete);

        engine.EstimateAndSync(_origin, _destination, false);
        Assert.Equal("aaaa", File.ReadAllText(Destination("Light/2024/a.fit")));
        Assert.Equal("bbbb", File.ReadAllText(Destination("Light/2024/b.fit")));
        Assert.Equal("cc", File.ReadAllText(Destination("Bias/c.fit")));
        Assert.True(File.Exists(Destination("Light/2024/extra.fit")));
        Assert.True(File.Exists(Destination("Old/d.fit")));
        // Once synced, nothing differs and a new estimate is empty. Additive mode leaves the
        // destination-only files alone.
        Assert.Empty(engine.Estimate(_origin, _destination, false));

        // Same size, other last-write time: updated
        File.SetLastWriteTimeUtc(Path.Combine(_origin, "Bias/c.fit"), DateTime.UtcNow.AddDays(-1));
        // c.fit keeps its size but not its write time, and that alone yields the single item.
        Assert.Equal(SyncStatus.Update, engine.Estimate(_origin, _destination, false).Single().Status);
    }

    [Fact]
    public void MirrorSyncOnThreadDeletesExtraFilesAndFolders()
    {
        SyncEngine engine = new SyncEngine();
        // true selects mirror mode, which adds deletions: a file item for the extra file and a
        // directory item for the whole Old folder.
        List<SyncData> items = engine.Estimate(_origin, _destination, true);
        Assert.Contains(items, p => !p.IsDirectory && p.Status == SyncStatus.Delete && p.PathDestination == Destination("Light/2024/extra.fit"));
        Assert.Contains(items, p => p.IsDirectory && p.Status == SyncStatus.Delete && p.PathDestination == Destination("Old"));

        List<int> progress = new List<int>();
        int total = 0;
        using ManualResetEventSlim end = new ManualResetEventSlim();
        engine.SyncStart += (s, e) => total = e.Total;
        // Current counts from 1 up to the item count, once per item and in order.
        engine.SyncProgess += (s, e) => progress.Add(e.Current);
        engine.SyncEnd += (s, e) => end.Set();
        // SyncWithThread returns at once, so the test waits on SyncEnd for up to ten seconds
        // before checking the folders.
        engine.SyncWithThread(items);

        Assert.True(end.Wait(10000));
        Assert.Equal(items.Count, total);
        Assert.Equal(Enumerable.Range(1, items.Count), progress);
        Assert.False(File.Exists(Destination("Light/2024/extra.fit")));
        Assert.False(Directory.Exists(Destination("Old")));
        Assert.Equal("bbbb", File.ReadAllText(Destination("Light/2024/b.fit")));
        Assert.Empty(engine.Estimate(_origin, _destination, true));
    }

    [Fact]
    public void CancelStopsTheSyncAndErrorsAreRaised()
    {
        SyncEngine engine = new SyncEngine();
        List<SyncData> items = engine.Estimate(_origin, _destination, true);
        int done = 0;
        using ManualResetEventSlim end = new ManualResetEventSlim();
        // Calling Cancel from the first progress event stops the run after one item, so a fresh
        // estimate lists every item but that one.
        engine.SyncProgess += (s, e) => { done = e.Current; engine.Cancel(); };
        engine.SyncEnd += (s, e) => end.Set();
        engine.SyncWithThread(items);
        Assert.True(end.Wait(10000));
        Assert.Equal(1, done);
        Assert.Equal(items.Count - 1, engine.Estimate(_origin, _destination, true).Count);

        // A vanished origin file stops the sync with SyncError
        Exception error = null;
        using ManualResetEventSlim failed = new ManualResetEventSlim();
        engine.SyncError += (s, e) => { error = e.GetException(); failed.Set(); };
        // The origin file of this item does not exist, so copying it fails and SyncError delivers
        // an IOException.
        engine.SyncWithThread(new List<SyncData> { new SyncData { PathOrigin = Path.Combine(_origin, "none.fit"), PathDestination = Destination("none.fit") } });
        Assert.True(failed.Wait(10000));
        Assert.IsAssignableFrom<IOException>(error);
    }

    [Fact]
    public void DeleteEmptyDirRemovesEmptyFoldersOnly()
    {
        // Two folder chains with no files in them. Each whole chain is removed, including its top
        // folder, while folders holding files stay.
        Directory.CreateDirectory(Destination("Empty/Deep/Deeper"));
        Directory.CreateDirectory(Destination("Dark/2024"));
        SyncEngine engine = new SyncEngine();

        // The second argument marks the path as the root. true keeps the root even when it ends up
        // empty, and false lets it be deleted too.
        engine.DeleteEmptyDir(_destination, true);
        Assert.False(Directory.Exists(Destination("Empty")));
        Assert.False(Directory.Exists(Destination("Dark")));
        Assert.True(File.Exists(Destination("Light/2024/b.fit")));
        Assert.True(File.Exists(Destination("Old/d.fit")));

        // The root is kept when it is the root, deleted when empty otherwise
        string root = Path.Combine(_dir, "root");
        Directory.CreateDirectory(Path.Combine(root, "sub"));
        engine.DeleteEmptyDir(root, true);
        Assert.True(Directory.Exists(root));
        engine.DeleteEmptyDir(root, false);
        Assert.False(Directory.Exists(root));
    }
}
