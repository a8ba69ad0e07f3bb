/*
 * Holds the shared test fixtures: Order and Line entities keyed by int, a ShopContext over an open
 * in-memory SQLite connection, repositories for orders and lines, a logger that records messages,
 * and an OrderService that maps between Order and OrderDto. Each test opens its own context
 * through ShopContext.Open, builds repositories on it and reads results back with Stored. Most
 * service methods wrap repository calls in delegates that turn DTOs into entities on the way in
 * and entities into DTOs on the way out. Some pass ToEntity, ToDto and repository methods
 * separately to the generic helper instead. Test parallelization is off for the assembly because a
 * test swaps the process-wide Console output.
 */
using System.ComponentModel.DataAnnotations;
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;
using IxvoFen.Framework.Business.Provider.Repository.Services;
using IxvoFen.Framework.Entity.Key.Base;
using IxvoFen.Framework.Paging.Provider.Response;
using IxvoFen.Framework.Paging.Request;
using IxvoFen.Framework.Repository.Id.Efc.Provider.Services;
using IxvoFen.Framework.Repository.Id.Efc.Services;
using IxvoFen.Framework.Repository.Model.Params;
using IxvoFen.Framework.Repository.Model.Results;
using IxvoFen.Framework.Repository.Provider.Services;
using IxvoFen.Framework.Repository.Services;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvoFen.Framework.Tests;

// The caller's part: entities, a context on SQLite in memory, repositories and a service.
public class Order : IIdEntity<int>
{
    public int Id { get; set; }
    /// <summary>
    /// [Required] makes the Customer column non-nullable in the created schema, so an Order without
    /// a Customer fails when saved.
    /// </summary>
    [Required]
    public string Customer { get; set; }
}

public class Line : IIdEntity<int>
{
    public int Id { get; set; }
    /// <summary>
    /// A plain key value with no navigation; a line points at no order unless a callback or the
    /// caller sets it.
    /// </summary>
    public int OrderId { get; set; }
    /// <summary>
    /// Being required, a Line with no Product makes a save throw, which the rollback tests use.
    /// </summary>
    [Required]
    public string Product { get; set; }
}

public class OrderDto
{
    public int Id { get; set; }
    [Required]
    public string Customer { get; set; }
}

public class ShopContext(DbContextOptions<ShopContext> options) : DbContext(options)
{
    public DbSet<Order> Orders { get; set; }
    public DbSet<Line> Lines { get; set; }

    public static ShopContext Open()
    {
        var connection = new SqliteConnection("DataSource=:memory:");
        // An in-memory SQLite database lives only while its connection is open, so the connection
        // is opened here and left open for the context's lifetime.
        connection.Open();
        var context = new ShopContext(new DbContextOptionsBuilder<ShopContext>().UseSqlite(connection).Options);
        // Creates the tables from the model; without this step the empty database has no Orders or
        // Lines tables.
        context.Database.EnsureCreated();
        return context;
    }

    // What the database holds, read past the change tracker.
    public string[] Stored() => Orders.AsNoTracking().OrderBy(o => o.Id).Select(o => o.Customer).ToArray();
}

/// <summary>
/// Order repository that has Line as its child entity, with both keyed by int.
/// </summary>
public class OrderRepository(ShopContext context) : EFcRepositoryEntityMgmtId<ShopContext, Order, int, Line, int>(context, context.Orders, context.Lines)
{
    /// <summary>
    /// Exposes the repository typed as the id interface, through which the service calls GetByIds
    /// and GetByIdsAsync.
    /// </summary>
    public IEfcRepositoryEntityId<ShopContext, Order, int> Ids => this;

    /// <summary>
    /// Orders by Id before paging so each page holds a fixed slice. Over five orders, page 2 of
    /// size 2 is expected to be C and D.
    /// </summary>
    public Task<PagedList<Order>> Page(IPagingParameters paging) => GetFilteredItems(Entities.OrderBy(o => o.Id), paging);
}

/// <summary>
/// Read-only repository over the same Orders set, checked alongside OrderRepository for GetByIds.
/// </summary>
public class OrderReadRepository(ShopContext context) : EfcRepositoryEntityReadOnlyId<ShopContext, Order, int>(context, context.Orders);

/// <summary>
/// The constructor without a logger makes counts appear on the console, as the logging test
/// expects. The other constructor sends them to the given logger.
/// </summary>
public class LineRepository : EFcRepositoryEntityMgmt<ShopContext, Line>
{
    public LineRepository(ShopContext context) : base(context, context.Lines) { }
    public LineRepository(IRepositoryLogger logger, ShopContext context) : base(logger, context, context.Lines) { }
}

public class RecordingLogger : IRepositoryLogger
{
    /// <summary>
    /// Messages in call order; only the text is kept and the color is dropped.
    /// </summary>
    public List<string> Lines { get; } = [];
    public IRepositoryLogger Log(string message, ConsoleColor color = ConsoleColor.White) { Lines.Add(message); return this; }
    public IRepositoryLogger LogCreated(int count) => Log($"Created: {count}");
    public IRepositoryLogger LogUpdated(int count) => Log($"Updated: {count}");
    public IRepositoryLogger LogDeleted(int count) => Log($"Deleted: {count}");
    public IRepositoryLogger LogQuery(int count) => Log($"Queried: {count}");
    public IRepositoryLogger LogSaved(int count) => Log($"Saved: {count}");
}

// Each public method hands a protected helper of the base a delegate over the repository; a test
// may pass its own delegate in its place.
public class OrderService(OrderRepository repository) : BusinessRepositoryMgmtService<OrderDto, Order, int, OrderRepository>(repository)
{
    /// <summary>
    /// A null entity maps to a null DTO, so a lookup that finds nothing yields null instead of
    /// throwing.
    /// </summary>
    public static OrderDto ToDto(Order e) => e == null ? null : new OrderDto { Id = e.Id, Customer = e.Customer };
    public static Order ToEntity(OrderDto d, bool isUpdate = false) => new() { Id = d.Id, Customer = d.Customer };
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, and the JSON save methods at
    /// the end of the class use them.
    /// </summary>
    public static readonly System.Text.Json.JsonSerializerOptions Json = new(System.Text.Json.JsonSerializerDefaults.Web);

    OrderDto Get(int id) => ToDto(Repository.GetById(id));
    async Task<OrderDto> GetAsync(int id) => ToDto(await Repository.GetByIdAsync(id));
    OrderDto ByCustomer(string customer) => Repository.GetAll().Where(o => o.Customer == customer).Select(ToDto).FirstOrDefault();
    OrderDto[] AllOf(string customer) => Repository.GetAll().Where(o => o.Customer == customer).Select(ToDto).ToArray();
    /// <summary>
    /// A null id array means every order, which All relies on; otherwise only the listed ids are
    /// fetched.
    /// </summary>
    OrderDto[] ByIds(int[] ids) => (ids == null ? Repository.GetAll() : Repository.Ids.GetByIds(ids)).Select(ToDto).ToArray();
    /// <summary>
    /// Passes null through, so an absent part of a save result stays null instead of becoming an
    /// empty array.
    /// </summary>
    OrderDto[] Dtos(IEnumerable<Order> entities) => entities?.Select(ToDto).ToArray();
    /// <summary>
    /// Looks the order up first and returns null for an unknown id, so Delete is never handed null.
    /// </summary>
    OrderDto Remove(int id) => Repository.GetById(id) is { } e ? ToDto(Repository.Delete(e)) : null;
    /// <summary>
    /// Loads the listed orders by id, then deletes that set as one range and maps what comes back.
    /// </summary>
    OrderDto[] RemoveAll(int[] ids) => Dtos(Repository.DeleteRange(Repository.Ids.GetByIds(ids)));
    OrderDto Add(OrderDto d) => ToDto(Repository.Create(ToEntity(d)));
    OrderDto Change(OrderDto d) => ToDto(Repository.Update(ToEntity(d)));
    Tuple<OrderDto[], OrderDto[], OrderDto[]> Save(Tuple<OrderDto[], OrderDto[], int[]> t)
    {
        // Create and update DTOs are mapped lazily through Select, and delete ids are first
        // resolved to orders. A null part of the tuple stays null in the parameters, and the whole
        // batch goes through SaveRangeTransaction.
        var r = Repository.SaveRangeTransaction(new MSaveRangeParams<Order> { CreateEntities = t.Item1?.Select(d => ToEntity(d)), UpdateEntities = t.Item2?.Select(d => ToEntity(d)), DeleteEntities = t.Item3 == null ? null : Repository.Ids.GetByIds(t.Item3) });
        // The result tuple mirrors the request: created, updated and deleted orders, each as DTOs.
        return new(Dtos(r.CreateEntities), Dtos(r.UpdateEntities), Dtos(r.DeleteEntities));
    }
    Task<MSaveRangeResults<Order>> PersistAsync(MSaveRangeParams<Order> p) => Repository.SaveRangeTransactionAsync(p);
    /// <summary>
    /// A null id array becomes empty, so the lookup runs on nothing rather than on null.
    /// </summary>
    Task<IEnumerable<Order>> DeletedAsync(int[] ids) => Repository.Ids.GetByIdsAsync(ids ?? []);

    // B1
    public MDtoResponse<OrderDto> Find(MDtoRequestFindByInt r, Func<int, OrderDto> f = null) => Find<MDtoRequestFindByInt, MDtoResponse<OrderDto>, int>(r, f ?? Get);
    public MDtoResponse<OrderDto> FindBy(MDtoRequestFindByString r, Func<string, OrderDto> f = null) => FindBy<MDtoRequestFindByString, MDtoResponse<OrderDto>, string>("Customer", r, f ?? ByCustomer);
    public Task<MDtoResponse<OrderDto>> FindByAsync(MDtoRequestFindByString r) => FindByAsync<MDtoRequestFindByString, MDtoResponse<OrderDto>, string>("Customer", r, c => Task.FromResult(ByCustomer(c)));
    /// <summary>
    /// The same call as FindByAsync, through the overload that takes the delegate before the name.
    /// </summary>
    public Task<MDtoResponse<OrderDto>> FindByAsync2(MDtoRequestFindByString r) => FindByAsync<MDtoRequestFindByString, MDtoResponse<OrderDto>, string>(r, c => Task.FromResult(ByCustomer(c)), "Customer");
    public Task<MDtoResponse<OrderDto>> FindAsync(MDtoRequestFindByInt r, Func<int, Task<OrderDto>> f = null) => FindAsync<MDtoRequestFindByInt, MDtoResponse<OrderDto>, int>(r, f ?? GetAsync);
    // B2
    public MDtoResponse<string> GetCustomer(MDtoRequestFindByInt r) => GetValue<MDtoRequestFindByInt, MDtoResponse<string>, int, string>("GetCustomer", r, "Customer", id => Get(id)?.Customer);
    public Task<MDtoResponse<string>> GetCustomerAsync(MDtoRequestFindByInt r) => GetValueAsync<MDtoRequestFindByInt, MDtoResponse<string>, int, string>("GetCustomerAsync", r, "Customer", async id => (await GetAsync(id))?.Customer);
    public Task<MDtoResponse<string>> FindCustomerAsync(MDtoRequestFindByInt r) => FindAsync<MDtoRequestFindByInt, MDtoResponse<string>, int, string>("FindCustomerAsync", "Customer", r, async id => (await GetAsync(id))?.Customer);
    public Task<MDtoResponse<string>> GroupAsync(MDtoRequestFindByInt r) => FindManyGroupAsync<MDtoRequestFindByInt, MDtoResponse<string>, int, string>(r, async id => (await GetAsync(id))?.Customer, "Customer", "GroupAsync");
    // B3
    public MDtoResponseRange<OrderDto> FindMany(MDtoRequestFindByString r, Func<string, OrderDto[]> f = null) => FindMany<MDtoRequestFindByString, MDtoResponseRange<OrderDto>, string>("Customer", r, f ?? AllOf);
    public Task<MDtoResponseRange<OrderDto>> FindManyAsync(MDtoRequestFindByString r) => FindManyAsync<MDtoRequestFindByString, MDtoResponseRange<OrderDto>, string>("Customer", r, c => Task.FromResult(AllOf(c)));
    public Task<MDtoResponseRange<OrderDto>> FindManyAsync2(MDtoRequestFindByString r) => FindManyAsync<MDtoRequestFindByString, MDtoResponseRange<OrderDto>, string>(r, c => Task.FromResult(AllOf(c)), "Customer");
    // B4
    public MDtoResponseRange<OrderDto> All(MDtoRequest r) => All<MDtoRequest, MDtoResponseRange<OrderDto>>(r, () => ByIds(null));
    public Task<MDtoResponseRange<OrderDto>> AllAsync(MDtoRequest r) => AllAsync<MDtoRequest, MDtoResponseRange<OrderDto>>(r, async () => Dtos(await Repository.GetAllAsync()));
    // B5
    public MDtoResponseRange<OrderDto> FindRange(MDtoRequestFindRangeByInts r, bool allowAll = false) => FindRange<MDtoRequestFindRangeByInts, MDtoResponseRange<OrderDto>, int>(r, ByIds, allowAll);
    public Task<MDtoResponseRange<OrderDto>> FindRangeAsync(MDtoRequestFindRangeByInts r, bool allowAll = false) => FindRangeAsync<MDtoRequestFindRangeByInts, MDtoResponseRange<OrderDto>, int>(r, ids => Task.FromResult(ByIds(ids)), allowAll);
    // B6
    public MDtoResponse<OrderDto> Create(MDtoRequest<OrderDto> r, Func<OrderDto, OrderDto> f = null) => Create<MDtoRequest<OrderDto>, MDtoResponse<OrderDto>>(r, f ?? Add);
    /// <summary>
    /// Differs from Create only in the base overload, which names the DTO type as an extra type
    /// argument.
    /// </summary>
    public MDtoResponse<OrderDto> CreateModel(MDtoRequest<OrderDto> r) => Create<OrderDto, MDtoRequest<OrderDto>, MDtoResponse<OrderDto>>(r, Add);
    public Task<MDtoResponse<OrderDto>> CreateAsync(MDtoRequest<OrderDto> r) => CreateAsync<MDtoRequest<OrderDto>, MDtoResponse<OrderDto>>(r, async d => ToDto(await Repository.CreateAsync(ToEntity(d))));
    public Task<MDtoResponse<OrderDto>> CreateModelAsync(MDtoRequest<OrderDto> r) => CreateAsync<OrderDto, MDtoRequest<OrderDto>, MDtoResponse<OrderDto>>(r, async d => ToDto(await Repository.CreateAsync(ToEntity(d))));
    // B7
    public MDtoResponse<OrderDto> Update(MDtoRequest<OrderDto> r) => Update<MDtoRequest<OrderDto>, MDtoResponse<OrderDto>>(r, Change);
    public MDtoResponse<OrderDto> UpdateModel(MDtoRequest<OrderDto> r) => Update<OrderDto, MDtoRequest<OrderDto>, MDtoResponse<OrderDto>>(r, Change);
    public Task<MDtoResponse<OrderDto>> UpdateAsync(MDtoRequest<OrderDto> r) => UpdateAsync<MDtoRequest<OrderDto>, MDtoResponse<OrderDto>>(r, async d => ToDto(await Repository.UpdateAsync(ToEntity(d))));
    public Task<MDtoResponse<OrderDto>> UpdateModelAsync(MDtoRequest<OrderDto> r) => UpdateAsync<OrderDto, MDtoRequest<OrderDto>, MDtoResponse<OrderDto>>(r, async d => ToDto(await Repository.UpdateAsync(ToEntity(d))));
    // B8
    public MDtoResponseRange<OrderDto> CreateRange(MDtoRequestRange<OrderDto> r) => CreateRange<MDtoRequestRange<OrderDto>, MDtoResponseRange<OrderDto>>(r, a => Dtos(Repository.CreateRange(a.Select(d => ToEntity(d)))));
    public Task<MDtoResponseRange<OrderDto>> CreateRangeAsync(MDtoRequestRange<OrderDto> r) => CreateRangeAsync<MDtoRequestRange<OrderDto>, MDtoResponseRange<OrderDto>>(r, async a => Dtos(await Repository.CreateRangeAsync(a.Select(d => ToEntity(d)))));
    /// <summary>
    /// The mapped entities are materialized with ToList before UpdateRange, unlike the create
    /// forms, which pass the lazy Select.
    /// </summary>
    public MDtoResponseRange<OrderDto> UpdateRange(MDtoRequestRange<OrderDto> r) => UpdateRange<MDtoRequestRange<OrderDto>, MDtoResponseRange<OrderDto>>(r, a => Dtos(Repository.UpdateRange(a.Select(d => ToEntity(d)).ToList())));
    public Task<MDtoResponseRange<OrderDto>> UpdateRangeAsync(MDtoRequestRange<OrderDto> r) => UpdateRangeAsync<MDtoRequestRange<OrderDto>, MDtoResponseRange<OrderDto>>(r, async a => Dtos(await Repository.UpdateRangeAsync(a.Select(d => ToEntity(d)).ToList())));
    // B9
    public MDtoResponse<OrderDto> Delete(MDtoRequestDelete<int> r) => Delete<MDtoRequestDelete<int>, MDtoResponse<OrderDto>, int>(r, Remove);
    /// <summary>
    /// Like Remove, this returns null for an unknown id without calling DeleteAsync.
    /// </summary>
    public Task<MDtoResponse<OrderDto>> DeleteAsync(MDtoRequestDelete<int> r) => DeleteAsync<MDtoRequestDelete<int>, MDtoResponse<OrderDto>, int>(r, async id => await Repository.GetByIdAsync(id) is { } e ? ToDto(await Repository.DeleteAsync(e)) : null);
    public MDtoResponseRange<OrderDto> DeleteRange(MDtoRequestDeleteRange<int> r) => DeleteRange<MDtoRequestDeleteRange<int>, MDtoResponseRange<OrderDto>, int>(r, RemoveAll);
    public Task<MDtoResponseRange<OrderDto>> DeleteRangeAsync(MDtoRequestDeleteRange<int> r) => DeleteRangeAsync<MDtoRequestDeleteRange<int>, MDtoResponseRange<OrderDto>, int>(r, async ids => Dtos(await Repository.DeleteRangeAsync(await DeletedAsync(ids))));
    // B10
    public MDtoResponseRanges<OrderDto> SaveRange(MDtoRequestRanges<OrderDto, int> r) => SaveRange<MDtoRequestRanges<OrderDto, int>, MDtoResponseRanges<OrderDto>, int>(r, Save);
    /// <summary>
    /// Rather than one delegate, this form passes the repository save, the mapping functions and
    /// the id lookup separately to the helper.
    /// </summary>
    public MDtoResponseRanges<OrderDto> SaveEntities(MDtoRequestRanges<OrderDto, int> r) => SaveRange<MDtoRequestRanges<OrderDto, int>, MDtoResponseRanges<OrderDto>, int, Order>(r, Repository.SaveRangeTransaction, ToEntity, Repository.Ids.GetByIds, ToDto);
    public Task<MDtoResponseRanges<OrderDto>> SaveRangeAsync(MDtoRequestRanges<OrderDto, int> r) => SaveRangeAsync<MDtoRequestRanges<OrderDto, int>, MDtoResponseRanges<OrderDto>, int>(r, t => Task.FromResult(Save(t)));
    public Task<MDtoResponseRanges<OrderDto>> SaveEntitiesAsync(MDtoRequestRanges<OrderDto, int> r) => SaveRangeAsync<MDtoRequestRanges<OrderDto, int>, MDtoResponseRanges<OrderDto>, int, Order>(r, PersistAsync, ToEntity, DeletedAsync, ToDto);
    /// <summary>
    /// Keys are strings here and the delegate only throws. A response that comes back without that
    /// exception was therefore produced without reaching the delegate.
    /// </summary>
    public MDtoResponseRanges<OrderDto> SaveRangeByKeys(MDtoRequestRanges<OrderDto, string> r) => SaveRange<MDtoRequestRanges<OrderDto, string>, MDtoResponseRanges<OrderDto>, string>(r, _ => throw new Exception("the delegate ran"));
    /// <summary>
    /// The same as SaveEntitiesAsync, with the mapping and lookup delegates placed before the save
    /// delegate.
    /// </summary>
    public Task<MDtoResponseRanges<OrderDto>> SaveEntitiesAsync2(MDtoRequestRanges<OrderDto, int> r) => SaveRangeAsync<MDtoRequestRanges<OrderDto, int>, MDtoResponseRanges<OrderDto>, int, Order>(r, ToEntity, DeletedAsync, PersistAsync, ToDto);
    // B11
    public Task<MMinResponseRanges> SaveJsonAsync(MMinRequestRangesInt r) => SaveRangeAsync<MMinRequestRangesInt, int>(r, t => Task.FromResult(Save(t)), Json);
    public Task<MMinResponseRanges> SaveJsonEntitiesAsync(MMinRequestRangesInt r) => SaveRangeAsync<MMinRequestRangesInt, int, Order>(r, ToEntity, DeletedAsync, PersistAsync, ToDto, Json);
    public Task<MMinResponseRanges> SaveMinAsync(MMinRequestRangesInt r) => SaveRangeMinAsync<MMinRequestRangesInt, int>(r, t => Task.FromResult(Save(t)), Json);
    public Task<MMinResponseRanges> SaveMinEntitiesAsync(MMinRequestRangesInt r) => SaveRangeMinAsync<MMinRequestRangesInt, int, Order>(r, PersistAsync, ToEntity, DeletedAsync, ToDto, Json);
}
