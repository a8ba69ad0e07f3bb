/*
 * Runs the framework end to end. An open in-memory SQLite connection backs ShopContext,
 * OrderRepository wraps its Orders and Lines sets, and OrderService maps OrderDto to Order around
 * that repository. Each step reads Ids from an earlier reply, so the create, find, batch save and
 * delete steps must run in this order.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Encodings.Web;
using System.Text.Json;
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Business.Provider.Repository.Services;
using IxvoFen.Framework.Entity.Key.Base;
using IxvoFen.Framework.Repository.Id.Efc.Provider.Services;
using IxvoFen.Framework.Repository.Id.Efc.Services;
using IxvoFen.Framework.Repository.Model.Params;
using IxvoFen.Framework.Repository.Model.Results;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

// One short run through the real classes on SQLite in memory, printing each reply.
using var connection = new SqliteConnection("DataSource=:memory:");
// An in-memory SQLite database lasts only while its connection stays open. The connection is
// opened here and handed to the context so that EF does not open and close it, which would drop
// the tables and rows.
connection.Open();
using var db = new ShopContext(new DbContextOptionsBuilder<ShopContext>().UseSqlite(connection).Options);
// Builds the Orders and Lines tables from the model on the empty database.
db.Database.EnsureCreated();
var service = new OrderService(new OrderRepository(db));
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

// Each step passes its own data, so the batch step can print three arrays in place of one Data.
void Print(string step, IResponse reply, object data) =>
    Console.WriteLine($"{step}: {JsonSerializer.Serialize(new { reply.IsSuccess, reply.Message, Data = data }, json)}");

var created = service.CreateWithLines(new() { Data = new OrderDto { Customer = "Lan" }, SubData = [new LineDto { Product = "Trà" }, new LineDto { Product = "Cà phê" }] });
Print("Create a master with two children", created, created.Data);

// GetAsync serves as the lookup delegate. The Id comes from the create reply, so this step needs
// that create to have succeeded.
var found = await service.FindAsync<MDtoRequestFindByInt, MDtoResponse<OrderDto>, int>(new() { Id = created.Data.Id }, service.GetAsync);
Print("Find it by id", found, found.Data);

var saved = await service.SaveAsync(new()
{
    CreateData = [new OrderDto { Customer = "Minh" }, new OrderDto { Customer = "Hoa" }],
    UpdateData = [new OrderDto { Id = created.Data.Id, Customer = "Lan Anh" }]
});
Print("Save a mixed batch", saved, new { saved.CreatedData, saved.UpdatedData, saved.DeletedData });

var deleted = await service.DeleteAsync(new() { Id = saved.CreatedData[1].Id });
Print("Delete one record", deleted, deleted.Data);

public class Order : IIdEntity<int>
{
    public int Id { get; set; }
    [Required]
    public string Customer { get; set; }
}

public class Line : IIdEntity<int>
{
    public int Id { get; set; }
    public int OrderId { get; set; }
    [Required]
    public string Product { get; set; }
}

public class OrderDto
{
    public int Id { get; set; }
    [Required]
    public string Customer { get; set; }
}

public class LineDto
{
    public int Id { get; set; }
    [Required]
    public string Product { get; set; }
}

public class ShopContext(DbContextOptions<ShopContext> options) : DbContext(options)
{
    public DbSet<Order> Orders { get; set; }
    public DbSet<Line> Lines { get; set; }
}

public class OrderRepository(ShopContext context) : EFcRepositoryEntityMgmtId<ShopContext, Order, int, Line, int>(context, context.Orders, context.Lines);

public class OrderService(OrderRepository repository) : BusinessRepositoryMgmtService<OrderDto, Order, int, OrderRepository>(repository)
{
    static OrderDto ToDto(Order e) => e == null ? null : new OrderDto { Id = e.Id, Customer = e.Customer };
    /// <summary>
    /// isUpdate is not used and Id is copied either way. An update therefore targets the row with
    /// that Id, while a new DTO's Id of 0 lets the database assign the key.
    /// </summary>
    static Order ToEntity(OrderDto d, bool isUpdate) => new() { Id = d.Id, Customer = d.Customer };

    public async Task<OrderDto> GetAsync(int id) => ToDto(await Repository.GetByIdAsync(id));

    public MDtoResponse<OrderDto> CreateWithLines(MDtoRequest<OrderDto, LineDto> request) =>
        Create<OrderDto, MDtoRequest<OrderDto, LineDto>, MDtoResponse<OrderDto>>(request, dto =>
        {
            var lines = request.SubData.Select(l => new Line { Product = l.Product }).ToList();
            // The callback copies the saved master's key onto each child.
            var saved = Repository.CreateWithTransaction(ToEntity(dto, false), lines, (order, children) =>
            {
                // If the saved order got Id 1, both lines get OrderId 1 before they are stored.
                children.ForEach(c => c.OrderId = order.Id);
                return children;
            });
            // Item1 is the saved order; the saved lines are left out of the reply.
            return ToDto(saved.Item1);
        });

    /// <summary>
    /// The delete lookup returns an empty array when DeleteIds is null, so a batch without deletes
    /// removes nothing. The cast reaches GetByIdsAsync through the Efc Id interface.
    /// </summary>
    public Task<MDtoResponseRanges<OrderDto>> SaveAsync(MDtoRequestRanges<OrderDto, int> request) =>
        SaveRangeAsync<MDtoRequestRanges<OrderDto, int>, MDtoResponseRanges<OrderDto>, int, Order>(request, ToEntity,
            async ids => ids == null ? [] : await ((IEfcRepositoryEntityId<ShopContext, Order, int>)Repository).GetByIdsAsync(ids), SaveTransactionAsync, ToDto);

    Task<MSaveRangeResults<Order>> SaveTransactionAsync(MSaveRangeParams<Order> batch) => Repository.SaveRangeTransactionAsync(batch);

    /// <summary>
    /// Loads the order first. An unknown Id gives null without calling the repository's
    /// DeleteAsync.
    /// </summary>
    public Task<MDtoResponse<OrderDto>> DeleteAsync(MDtoRequestDelete<int> request) =>
        DeleteAsync<MDtoRequestDelete<int>, MDtoResponse<OrderDto>, int>(request, async id =>
            await Repository.GetByIdAsync(id) is { } order ? ToDto(await Repository.DeleteAsync(order)) : null);
}
