/*
 * Exercises the id-keyed features of OrderRepository against a fresh in-memory SQLite ShopContext
 * per test. It covers fetching many orders by key, creating and updating an order together with
 * its lines, and rolling back the transactional forms when a line fails. Lines are tied to their
 * order by OrderId through the Link callback. StoredLines reads them back past the change tracker,
 * so assertions see what the database holds rather than tracked instances.
 */
using IxvoFen.Framework.Repository.Id.Efc.Services;
using Microsoft.EntityFrameworkCore;

namespace IxvoFen.Framework.Tests;

public class IdRepositoryTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty database and
    /// repository.
    /// </summary>
    readonly ShopContext db = ShopContext.Open();
    readonly OrderRepository repo;

    public IdRepositoryTests() => repo = new OrderRepository(db);

    /// <summary>
    /// Builds unsaved lines with only Product set; Id and OrderId stay 0 until the repository or
    /// the callback fills them.
    /// </summary>
    static List<Line> Lines(params string[] products) => products.Select(p => new Line { Product = p }).ToList();

    // The callback copies the saved master's key onto each child.
    static List<Line> Link(Order order, List<Line> lines)
    {
        lines.ForEach(l => l.OrderId = order.Id);
        return lines;
    }

    /// <summary>
    /// Ordering by Id returns products in insertion order, so an existing child comes before one
    /// added by a later update.
    /// </summary>
    string[] StoredLines(int orderId) => db.Lines.AsNoTracking().Where(l => l.OrderId == orderId).OrderBy(l => l.Id).Select(l => l.Product).ToArray();

    [Fact] // I1
    public async Task Gets_many_by_id_on_a_mgmt_and_a_read_only_repository()
    {
        var a = repo.Create(new Order { Customer = "A" });
        var b = repo.Create(new Order { Customer = "B" });
        repo.Create(new Order { Customer = "C" });

        // Runs the same checks through the id interface, on both the managing repository and the
        // read-only one.
        foreach (IEfcRepositoryEntityId<ShopContext, Order, int> ids in new IEfcRepositoryEntityId<ShopContext, Order, int>[] { repo, new OrderReadRepository(db) })
        {
            // a.Id is asked for twice, yet only two orders are expected, so a repeated key yields
            // one entity. Results are sorted first because the order GetByIds returns is not
            // asserted.
            Assert.Equal(["A", "B"], ids.GetByIds([a.Id, b.Id, a.Id]).OrderBy(o => o.Id).Select(o => o.Customer));
            Assert.Equal(["B"], (await ids.GetByIdsAsync([b.Id, b.Id])).Select(o => o.Customer));
            Assert.Empty(ids.GetByIds([]));
        }
    }

    [Fact] // I2
    public async Task Creates_a_master_with_its_children()
    {
        var created = repo.Create(new Order { Customer = "A" }, Lines("a1", "a2"), Link);
        var inTransaction = repo.CreateWithTransaction(new Order { Customer = "B" }, Lines("b1"), Link);
        var createdAsync = await repo.CreateAsync(new Order { Customer = "C" }, Lines("c1"), Link);
        var inTransactionAsync = await repo.CreateWithTransactionAsync(new Order { Customer = "D" }, Lines("d1", "d2"), Link);

        Assert.Equal(["a1", "a2"], StoredLines(created.Item1.Id));
        Assert.Equal(["b1"], StoredLines(inTransaction.Item1.Id));
        Assert.Equal(["c1"], StoredLines(createdAsync.Item1.Id));
        Assert.Equal(["d1", "d2"], StoredLines(inTransactionAsync.Item1.Id));
        // Item2 holds the children as stored, each expected to carry a database-assigned Id.
        Assert.All(inTransactionAsync.Item2, l => Assert.True(l.Id > 0));
    }

    [Fact]
    public async Task CreateAsync_without_a_callback_still_stores_its_children()
    {
        // Without a callback nothing sets OrderId, so the check reads every line instead of
        // filtering by the order's key.
        var created = await repo.CreateAsync(new Order { Customer = "A" }, Lines("a1"), null);

        Assert.Equal(["a1"], db.Lines.AsNoTracking().Select(l => l.Product));
        Assert.True(created.Item2.Single().Id > 0);
    }

    [Fact] // I3
    public async Task Updates_a_master_adds_new_children_and_updates_existing_ones()
    {
        var a = repo.Create(new Order { Customer = "A" }, Lines("a1"), Link);
        var b = repo.Create(new Order { Customer = "B" }, Lines("b1"), Link);
        var c = repo.Create(new Order { Customer = "C" }, Lines("c1"), Link);
        var d = repo.Create(new Order { Customer = "D" }, Lines("d1"), Link);
        // Rebuilds the order's single stored line with its own Id and OrderId and a new Product;
        // for example, customer "A" gives "Ax".
        List<Line> Changed(Tuple<Order, IEnumerable<Line>> made) => [new Line { Id = made.Item2.Single().Id, OrderId = made.Item1.Id, Product = made.Item1.Customer + "x" }];

        // Arguments are the master, new children to add, existing children to update and the
        // callback. Item1 is expected to be the already tracked a.Item1, and Item3 the updated
        // children.
        var updated = repo.Updaate(new Order { Id = a.Item1.Id, Customer = "A2" }, Lines("a2"), Changed(a), Link);
        repo.UpdateWithTransaction(new Order { Id = b.Item1.Id, Customer = "B2" }, Lines("b2"), Changed(b), Link);
        // The update child lacks the master's key: the callback sets it.
        await repo.UpdaateAsync(new Order { Id = c.Item1.Id, Customer = "C2" }, Lines("c2"), [new Line { Id = c.Item2.Single().Id, Product = "Cx" }], Link);
        var updatedAsync = await repo.UpdateWithTransactionAsync(new Order { Id = d.Item1.Id, Customer = "D2" }, Lines("d2"), Changed(d), Link);

        Assert.Equal(["A2", "B2", "C2", "D2"], db.Stored());
        Assert.Equal(["Ax", "a2"], StoredLines(a.Item1.Id));
        Assert.Equal(["Bx", "b2"], StoredLines(b.Item1.Id));
        Assert.Equal(["Cx", "c2"], StoredLines(c.Item1.Id));
        Assert.Equal(["Dx", "d2"], StoredLines(d.Item1.Id));
        Assert.Same(a.Item1, updated.Item1);
        Assert.Equal("Dx", updatedAsync.Item3.Single().Product);
    }

    [Fact]
    public async Task A_failing_child_rolls_back_master_and_children_in_the_transaction_forms()
    {
        var kept = repo.Create(new Order { Customer = "K" }, Lines("k1"), Link);

        // The extra Line has no Product, which the required column rejects, so the transactional
        // create throws.
        Assert.ThrowsAny<Exception>(() => repo.CreateWithTransaction(new Order { Customer = "A" }, [.. Lines("a1"), new Line()], Link));
        // The failed entities stay tracked; clearing them stops the next call from trying to save
        // them again.
        db.ChangeTracker.Clear();
        await Assert.ThrowsAnyAsync<Exception>(() => repo.CreateWithTransactionAsync(new Order { Customer = "B" }, [.. Lines("b1"), new Line()], Link));
        db.ChangeTracker.Clear();
        await Assert.ThrowsAnyAsync<Exception>(() => repo.UpdateWithTransactionAsync(new Order { Id = kept.Item1.Id, Customer = "K2" }, [new Line()], null, Link));

        // "K" rather than "K2" shows the master update was undone together with its failed child.
        Assert.Equal(["K"], db.Stored());
        Assert.Equal(["k1"], db.Lines.AsNoTracking().Select(l => l.Product));
    }
}
