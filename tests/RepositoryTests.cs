/*
 * Checks the basic operations of OrderRepository on a fresh in-memory SQLite context per test:
 * reading, paging, creating, updating, deleting, batched saves, transactions with rollback, and
 * row-count logging. Seed creates orders in one range call and returns them with their assigned
 * ids. Later steps use them as keys or as tracked instances. Assertions read through db.Stored,
 * which bypasses the change tracker, so they show what was written.
 */
using IxvoFen.Framework.Paging.Provider.Request;
using IxvoFen.Framework.Repository.Model.Params;

namespace IxvoFen.Framework.Tests;

public class RepositoryTests
{
    readonly ShopContext db = ShopContext.Open();
    readonly OrderRepository repo;

    public RepositoryTests() => repo = new OrderRepository(db);

    /// <summary>
    /// Tests index the returned array in seed order; for example, seeded[1] is "B".
    /// </summary>
    Order[] Seed(params string[] customers) => repo.CreateRange(customers.Select(c => new Order { Customer = c }).ToList()).ToArray();

    [Fact] // R1
    public async Task Reads_all_and_one_by_key()
    {
        var seeded = Seed("A", "B");

        Assert.Equal(["A", "B"], repo.GetAll().Select(o => o.Customer));
        Assert.Equal(2, (await repo.GetAllAsync()).Count());
        Assert.Equal("B", repo.GetById(seeded[1].Id).Customer);
        Assert.Equal("A", (await repo.GetByIdAsync(seeded[0].Id)).Customer);
        // An unknown key is expected to give null rather than an exception.
        Assert.Null(repo.GetById(99));
    }

    [Fact] // R2
    public async Task Gives_one_page_with_its_figures()
    {
        Seed("A", "B", "C", "D", "E");

        // Five orders at size 2 make pages of 2, 2 and 1, and page 2 skips A and B.
        var page = await repo.Page(new PagingParameters { PageNumber = 2, PageSize = 2 });

        Assert.Equal(["C", "D"], page.Select(o => o.Customer));
        // TotalPages is 3 because five items need ceil(5 / 2) pages.
        Assert.Equal((2, 2, 5, 3), (page.MetaData.CurrentPage, page.MetaData.PageSize, page.MetaData.TotalCount, page.MetaData.TotalPages));
    }

    [Fact] // R3
    public async Task Creates_one_or_many()
    {
        var one = repo.Create(new Order { Customer = "A" });
        var two = await repo.CreateAsync(new Order { Customer = "B" });
        var range = repo.CreateRange([new Order { Customer = "C" }]);
        var rangeAsync = await repo.CreateRangeAsync([new Order { Customer = "D" }, new Order { Customer = "E" }]);

        Assert.True(one.Id > 0 && two.Id > one.Id);
        Assert.All(range.Concat(rangeAsync), o => Assert.True(o.Id > 0));
        Assert.Equal(["A", "B", "C", "D", "E"], db.Stored());
    }

    [Fact] // R4
    public async Task Updates_onto_the_tracked_instance()
    {
        var seeded = Seed("A", "B", "C", "D");

        // Given only new values, Update is expected to copy them onto the order the context
        // already tracks and return that instance.
        var updated = repo.Update(new Order { Id = seeded[0].Id, Customer = "A2" });
        await repo.UpdateAsync(new Order { Id = seeded[1].Id, Customer = "B2" });
        // This overload is handed the tracked instance and the new values explicitly.
        repo.Update(seeded[2], new Order { Id = seeded[2].Id, Customer = "C2" });
        await repo.UpdateAsync(seeded[3], new Order { Id = seeded[3].Id, Customer = "D2" });

        Assert.Same(seeded[0], updated);
        Assert.Equal("A2", seeded[0].Customer);
        Assert.Equal(["A2", "B2", "C2", "D2"], db.Stored());

        // Range updates take detached copies keyed by Id; C and D keep their earlier values.
        repo.UpdateRange([new Order { Id = seeded[0].Id, Customer = "A3" }]);
        await repo.UpdateRangeAsync([new Order { Id = seeded[1].Id, Customer = "B3" }]);
        Assert.Equal(["A3", "B3", "C2", "D2"], db.Stored());
    }

    [Fact] // R5
    public async Task Deletes_one_or_many()
    {
        var seeded = Seed("A", "B", "C", "D", "E");

        repo.Delete(seeded[0]);
        await repo.DeleteAsync(seeded[1]);
        repo.DeleteRange([seeded[2]]);
        await repo.DeleteRangeAsync([seeded[3]]);

        Assert.Equal(["E"], db.Stored());
    }

    [Fact] // R6
    public async Task Saves_a_batch_creates_then_updates_then_deletes()
    {
        var seeded = Seed("A", "B", "C", "D");
        // Batch i creates one new order, renames seeded[i] with a "2" suffix and deletes seeded[i
        // + 1]. Batch(0, "E") turns A into A2 and removes B.
        MSaveRangeParams<Order> Batch(int i, string name) => new()
        {
            CreateEntities = [new Order { Customer = name }],
            UpdateEntities = [new Order { Id = seeded[i].Id, Customer = seeded[i].Customer + "2" }],
            DeleteEntities = [seeded[i + 1]]
        };

        var rs = repo.SaveRange(Batch(0, "E"));
        await repo.SaveRangeAsync(Batch(2, "F"));

        Assert.True(rs.CreateEntities.Single().Id > 0);
        Assert.Equal("A2", rs.UpdateEntities.Single().Customer);
        // The deleted result is expected to be the same instance that was passed in.
        Assert.Same(seeded[1], rs.DeleteEntities.Single());
        Assert.Equal(["A2", "C2", "E", "F"], db.Stored());

        repo.SaveRangeTransaction(new() { CreateEntities = [new Order { Customer = "G" }] });
        await repo.SaveRangeTransactionAsync(new() { CreateEntities = [new Order { Customer = "H" }] });
        repo.ExecuteTransaction(() => repo.Create(new Order { Customer = "I" }));
        await repo.ExecuteTransactionAsync(() => repo.CreateAsync(new Order { Customer = "J" }));
        Assert.Equal(["A2", "C2", "E", "F", "G", "H", "I", "J"], db.Stored());
    }

    [Fact]
    public async Task A_failing_step_rolls_the_whole_transaction_back_and_rethrows()
    {
        var gone = new Order { Id = 99, Customer = "X" };

        // Order 99 was never stored, so deleting it fails, and the create of A in the same batch
        // must not remain.
        Assert.ThrowsAny<Exception>(() => repo.SaveRangeTransaction(new() { CreateEntities = [new Order { Customer = "A" }], DeleteEntities = [gone] }));
        // Failed entities stay tracked; clearing them keeps the next save from retrying them.
        db.ChangeTracker.Clear();
        await Assert.ThrowsAnyAsync<Exception>(() => repo.SaveRangeTransactionAsync(new() { CreateEntities = [new Order { Customer = "B" }], DeleteEntities = [gone] }));
        db.ChangeTracker.Clear();
        // An exception from the work itself is expected back as the same type, with C not kept.
        Assert.Throws<InvalidOperationException>(() => repo.ExecuteTransaction(() => { repo.Create(new Order { Customer = "C" }); throw new InvalidOperationException(); }));

        Assert.Empty(db.Stored());
    }

    [Fact] // R7
    public void Logs_row_counts_to_the_console_or_to_an_injected_logger()
    {
        var console = Console.Out;
        var written = new StringWriter();
        // Console.Out is process-wide; parallelization is disabled for the assembly, so no other
        // test writes into this capture.
        Console.SetOut(written);
        try
        {
            new LineRepository(db).Create(new Line { Product = "P" });
        }
        finally
        {
            // Restored in finally so a failing create doesn't leave later tests writing into the
            // StringWriter.
            Console.SetOut(console);
        }
        // The console line starts with a timestamp of digit groups, then " > " and the message
        // with "rows" appended.
        Assert.Matches(@"^\d{2}/\d{2}/\d{4} \d{2}:\d{2}:\d{2} > Created: 1 rows", written.ToString());

        var logger = new RecordingLogger();
        var lines = new LineRepository(logger, db);
        var line = lines.Create(new Line { Product = "Q" });
        lines.Update(line);
        lines.Delete(line);
        // Exactly these three entries are expected, so any query or save message from these calls
        // would fail the test.
        Assert.Equal(["Created: 1", "Updated: 1", "Deleted: 1"], logger.Lines);
    }

    [Fact]
    public async Task Null_or_empty_ranges_come_back_as_given_and_log_nothing()
    {
        var logger = new RecordingLogger();
        var lines = new LineRepository(logger, db);
        List<Line> empty = [];

        // Null and empty ranges are expected back as given, the empty one as the same instance,
        // with nothing logged.
        Assert.Null(lines.CreateRange(null));
        Assert.Same(empty, await lines.CreateRangeAsync(empty));
        Assert.Same(empty, lines.UpdateRange(empty));
        Assert.Null(await lines.DeleteRangeAsync(null));
        Assert.Empty(logger.Lines);
    }

    [Fact]
    public async Task A_range_created_from_a_lazy_sequence_comes_back_with_its_saved_ids()
    {
        var names = new[] { "A", "B" };

        // The input is an unmaterialized Select, which builds new Order objects on each
        // enumeration. The returned orders must still carry saved ids.
        var created = repo.CreateRange(names.Select(n => new Order { Customer = n }));
        var createdAsync = await repo.CreateRangeAsync(names.Select(n => new Order { Customer = n }));

        Assert.All(created.Concat(createdAsync), o => Assert.True(o.Id > 0));
    }
}
