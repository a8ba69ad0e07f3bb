/*
 * Checks the business service end to end against a real context. Each test seeds orders through
 * CreateRange, calls one service method in its sync, async and variant forms, and asserts on the
 * reply's IsSuccess, Message, FunctionName and data. It then checks the customer names left in
 * storage through db.Stored(). The refusal tests compare exact messages to show that the key and
 * data rules stop a request before its delegate or the store is reached.
 */
using System.Text.Json;
using IxvoFen.Framework.Business.Dto.Request;
using IxvoFen.Framework.Business.Dto.Response;

namespace IxvoFen.Framework.Tests;

public class BusinessTests
{
    /// <summary>
    /// xUnit builds a new instance for each test method, so each test gets its own context from
    /// ShopContext.Open.
    /// </summary>
    readonly ShopContext db = ShopContext.Open();
    readonly OrderService service;

    /// <summary>
    /// The service and its repository share that context, so db.Stored sees exactly what the
    /// service wrote.
    /// </summary>
    public BusinessTests() => service = new OrderService(new OrderRepository(db));

    /// <summary>
    /// Returns the created DTOs with their generated Ids in input order; the tests rely on this,
    /// for example Seed("A", "B")[1].Customer being "B".
    /// </summary>
    OrderDto[] Seed(params string[] customers) => service.CreateRange(new() { Data = customers.Select(c => new OrderDto { Customer = c }).ToArray() }).Data;

    /// <summary>
    /// Passing Message as the assertion text shows the refusal reason when a reply fails.
    /// FunctionName must match the public method's name, for example "Find".
    /// </summary>
    static void Ok(IResponse reply, string functionName)
    {
        Assert.True(reply.IsSuccess, reply.Message);
        Assert.Equal(functionName, reply.FunctionName);
        Assert.NotNull(reply.DateTime);
    }

    /// <summary>
    /// Compares the whole message, so a failure reply carrying different text would not pass as the
    /// expected refusal.
    /// </summary>
    static void Refused(IResponse reply, string message)
    {
        Assert.False(reply.IsSuccess);
        Assert.Equal(message, reply.Message);
    }

    [Fact] // B1
    public async Task Finds_one_record_by_key()
    {
        var seeded = Seed("A", "B");
        var byId = new MDtoRequestFindByInt { Id = seeded[0].Id };
        var byName = new MDtoRequestFindByString { Id = "B" };

        // Find looks up by the int key, while FindBy below matches the string against Customer.
        var found = service.Find(byId);
        Ok(found, "Find");
        Assert.Equal($"Tim OrderDto {seeded[0].Id} thành công!", found.Message);
        Assert.Equal("A", found.Data.Customer);
        Assert.Equal("A", (await service.FindAsync(byId)).Data.Customer);
        // FindBy with "B" must return the second seeded order, and its message names the column
        // and value.
        var foundBy = service.FindBy(byName);
        Ok(foundBy, "FindBy");
        Assert.Equal("Tim OrderDto theo Customer = B thành công!", foundBy.Message);
        Assert.Equal(seeded[1].Id, (await service.FindByAsync(byName)).Data.Id);
        Assert.Equal(seeded[1].Id, (await service.FindByAsync2(byName)).Data.Id);
    }

    [Fact] // B2
    public async Task Finds_one_value_by_key()
    {
        var request = new MDtoRequestFindByInt { Id = Seed("A")[0].Id };

        // The value lookups return a single property rather than the whole DTO, so Data is the
        // string "A".
        var value = service.GetCustomer(request);
        Ok(value, "GetCustomer");
        Assert.Equal("A", value.Data);
        Assert.Equal($"Tim Customer OrderDto {request.Id} thành công!", value.Message);
        Assert.Equal("A", (await service.GetCustomerAsync(request)).Data);
        Assert.Equal("A", (await service.FindCustomerAsync(request)).Data);
        var group = await service.GroupAsync(request);
        Ok(group, "GroupAsync");
        Assert.Equal("A", group.Data);
    }

    [Fact] // B3
    public async Task Finds_the_records_that_match_one_key()
    {
        // Two of the three seeded orders share the name "A", so every FindMany form must return
        // both.
        Seed("A", "B", "A");
        var request = new MDtoRequestFindByString { Id = "A" };

        var many = service.FindMany(request);
        Ok(many, "FindMany");
        Assert.Equal("Tìm OrderDto > Customer = A thành công!", many.Message);
        Assert.Equal(2, many.Data.Length);
        Assert.Equal(2, (await service.FindManyAsync(request)).Data.Length);
        var manyAsync = await service.FindManyAsync2(request);
        Ok(manyAsync, "FindManyAsync");
        Assert.Equal(2, manyAsync.Data.Length);
    }

    [Fact] // B4
    public async Task Lists_all()
    {
        // On an empty store All still returns an array, because Assert.Empty would throw on a null
        // Data.
        Assert.Empty(service.All(new MDtoRequest()).Data);
        Seed("A", "B");

        var all = service.All(new MDtoRequest());
        Ok(all, "All");
        // Rows come back in insertion order, "A" then "B".
        Assert.Equal(["A", "B"], all.Data.Select(d => d.Customer));
        Ok(await service.AllAsync(new MDtoRequest()), "AllAsync");
        Assert.Equal(2, (await service.AllAsync(new MDtoRequest())).Data.Length);
    }

    [Fact] // B5
    public async Task Finds_by_many_keys()
    {
        var seeded = Seed("A", "B", "C");
        // Asks for the first and third rows only, so the reply holds "A" and "C" and skips "B".
        var request = new MDtoRequestFindRangeByInts { Ids = [seeded[0].Id, seeded[2].Id] };

        var range = service.FindRange(request);
        Ok(range, "FindRange");
        Assert.Equal("Tìm 2 OrderDto thành công!", range.Message);
        Assert.Equal(["A", "C"], range.Data.Select(d => d.Customer));
        Assert.Equal(2, (await service.FindRangeAsync(request)).Data.Length);
        // A request with no Ids returns every row when allowAll is set; the same empty request
        // without it is refused further down.
        Assert.Equal(3, service.FindRange(new(), allowAll: true).Data.Length);
        Assert.Equal(3, (await service.FindRangeAsync(new(), allowAll: true)).Data.Length);
    }

    [Fact] // B6
    public async Task Creates_one()
    {
        // A positive Id shows that the database assigned the key on insert.
        var created = service.Create(new() { Data = new OrderDto { Customer = "A" } });
        Ok(created, "Create");
        Assert.Equal("Thêm OrderDto thành công!", created.Message);
        Assert.True(created.Data.Id > 0);
        service.CreateModel(new() { Data = new OrderDto { Customer = "B" } });
        Ok(await service.CreateAsync(new() { Data = new OrderDto { Customer = "C" } }), "CreateAsync");
        await service.CreateModelAsync(new() { Data = new OrderDto { Customer = "D" } });

        // Each of the four create forms adds exactly one row.
        Assert.Equal(["A", "B", "C", "D"], db.Stored());
    }

    [Fact] // B7
    public async Task Updates_one()
    {
        var seeded = Seed("A", "B", "C", "D");
        // Keeps the seeded Id and appends "2" to the name, so "A" becomes "A2" on the same row.
        MDtoRequest<OrderDto> Changed(int i) => new() { Data = new OrderDto { Id = seeded[i].Id, Customer = seeded[i].Customer + "2" } };

        var updated = service.Update(Changed(0));
        Ok(updated, "Update");
        Assert.Equal("A2", updated.Data.Customer);
        service.UpdateModel(Changed(1));
        Ok(await service.UpdateAsync(Changed(2)), "UpdateAsync");
        await service.UpdateModelAsync(Changed(3));

        Assert.Equal(["A2", "B2", "C2", "D2"], db.Stored());
    }

    [Fact] // B8
    public async Task Creates_or_updates_many()
    {
        var created = service.CreateRange(new() { Data = [new OrderDto { Customer = "A" }, new OrderDto { Customer = "B" }] });
        // Total counts the created items, 2 here.
        Assert.Equal((true, 2, "Thêm 2 OrderDto thành công!"), (created.IsSuccess, created.Total, created.Message));
        Assert.All(created.Data, d => Assert.True(d.Id > 0));
        Ok(created, "CreateRange");
        var createdAsync = await service.CreateRangeAsync(new() { Data = [new OrderDto { Customer = "C" }] });
        Ok(createdAsync, "CreateRangeAsync");

        var updated = service.UpdateRange(new() { Data = [new OrderDto { Id = created.Data[0].Id, Customer = "A2" }] });
        Assert.Equal((true, 1), (updated.IsSuccess, updated.Total));
        Ok(updated, "UpdateRange");
        await service.UpdateRangeAsync(new() { Data = [new OrderDto { Id = createdAsync.Data[0].Id, Customer = "C2" }] });

        // "B" was never updated, so it keeps its name between the two updated rows.
        Assert.Equal(["A2", "B", "C2"], db.Stored());
    }

    [Fact] // B9
    public async Task Deletes_one_or_many()
    {
        // Seeds five rows; the next four calls each delete one row through a different form, which
        // should leave "E".
        var ids = Seed("A", "B", "C", "D", "E").Select(d => d.Id).ToArray();

        var deleted = service.Delete(new() { Id = ids[0] });
        // The delete reply carries the removed row's values, so Customer is still "A".
        Assert.Equal((true, "A", $"Xóa OrderDto {ids[0]} thành công!"), (deleted.IsSuccess, deleted.Data.Customer, deleted.Message));
        Ok(deleted, "Delete");
        Ok(await service.DeleteAsync(new() { Id = ids[1] }), "DeleteAsync");
        var range = service.DeleteRange(new() { Ids = [ids[2]] });
        Ok(range, "DeleteRange");
        var rangeAsync = await service.DeleteRangeAsync(new() { Ids = [ids[3]] });
        Ok(rangeAsync, "DeleteRangeAsync");
        Assert.Equal("Xóa 1 OrderDto thành công!", rangeAsync.Message);

        Assert.Equal(["E"], db.Stored());
    }

    [Theory] // B10
    [InlineData("tuple")]
    [InlineData("entities")]
    [InlineData("tupleAsync")]
    [InlineData("entitiesAsync")]
    [InlineData("entitiesAsync2")]
    public async Task Saves_a_mixed_batch(string form)
    {
        // Each form receives the same batch: create "C", rename "A" to "A2" and delete "B".
        var seeded = Seed("A", "B");
        var request = new MDtoRequestRanges<OrderDto, int>
        {
            CreateData = [new OrderDto { Customer = "C" }],
            UpdateData = [new OrderDto { Id = seeded[0].Id, Customer = "A2" }],
            DeleteIds = [seeded[1].Id]
        };

        var reply = form switch
        {
            "tuple" => service.SaveRange(request),
            "entities" => service.SaveEntities(request),
            "tupleAsync" => await service.SaveRangeAsync(request),
            "entitiesAsync" => await service.SaveEntitiesAsync(request),
            _ => await service.SaveEntitiesAsync2(request)
        };

        Assert.True(reply.IsSuccess, reply.Message);
        // The counts in the message run created / updated / deleted, here 1 / 1 / 1.
        Assert.Equal("Lưu 1 / 1 / 1 OrderDto thành công!", reply.Message);
        Assert.Equal((1, 1, 1), (reply.TotalCreated, reply.TotalUpdated, reply.TotalDeleted));
        Assert.True(reply.CreatedData.Single().Id > 0);
        // DeletedData holds the values the row had before it was removed.
        Assert.Equal("B", reply.DeletedData.Single().Customer);
        Assert.Equal(["A2", "C"], db.Stored());
    }

    [Theory] // B11
    [InlineData("json")]
    [InlineData("jsonEntities")]
    [InlineData("min")]
    [InlineData("minEntities")]
    public async Task Saves_a_mixed_batch_from_json_strings(string form)
    {
        var seeded = Seed("A", "B");
        // CD and UD carry the DTOs as JSON strings and DI carries the keys to delete.
        var request = new MMinRequestRangesInt
        {
            CD = ["{\"customer\":\"C\"}"],
            UD = [$"{{\"id\":{seeded[0].Id},\"customer\":\"A2\"}}"],
            DI = [seeded[1].Id]
        };

        var reply = form switch
        {
            "json" => await service.SaveJsonAsync(request),
            "jsonEntities" => await service.SaveJsonEntitiesAsync(request),
            "min" => await service.SaveMinAsync(request),
            _ => await service.SaveMinEntitiesAsync(request)
        };

        Assert.True(reply.IsSuccess, reply.Message);
        Assert.Equal((1, 1, 1), (reply.TC, reply.TU, reply.TD));
        // The JSON uses lower-case property names, so it is read back with the same
        // OrderService.Json options the service writes with.
        var created = JsonSerializer.Deserialize<OrderDto>(reply.CD.Single(), OrderService.Json);
        Assert.Equal("C", created.Customer);
        Assert.True(created.Id > 0);
        // With seeded[1].Id equal to 2, the deleted row comes back as {"id":2,"customer":"B"}.
        Assert.Equal($"{{\"id\":{seeded[1].Id},\"customer\":\"B\"}}", reply.DD.Single());
        Assert.Equal(["A2", "C"], db.Stored());
    }

    /// <summary>
    /// GetMessages builds these messages. It walks to the innermost exception, so "disk gone"
    /// appears rather than "wrapper". With ShowExMessage true and ShowExContent true the text is
    /// the base message, then "disk gone", then the request JSON; false and true gives the base
    /// message and the JSON only.
    /// </summary>
    [Theory] // B12
    [InlineData(null, null, "Tim OrderDto 7 thất bại!")]
    [InlineData(true, null, "Tim OrderDto 7 thất bại! disk gone")]
    [InlineData(true, true, "Tim OrderDto 7 thất bại! disk gone {\"Id\":7}")]
    [InlineData(false, true, "Tim OrderDto 7 thất bại! {\"Id\":7}")]
    public async Task A_throwing_delegate_becomes_a_failure_reply(bool? showExMessage, bool? showExContent, string message)
    {
        var request = new MDtoRequestFindByInt { Id = 7, ShowExMessage = showExMessage, ShowExContent = showExContent };
        var cause = new Exception("wrapper", new InvalidOperationException("disk gone"));

        // Both forms receive a lookup delegate that throws, so the failure reply comes from the
        // caught exception.
        var reply = service.Find(request, _ => throw cause);
        var replyAsync = await service.FindAsync(request, _ => throw cause);

        Refused(reply, message);
        // FunctionName and DateTime are set on failure replies too, not only on successful ones.
        Assert.Equal("Find", reply.FunctionName);
        Assert.NotNull(reply.DateTime);
        Refused(replyAsync, message);
        Assert.Equal("FindAsync", replyAsync.FunctionName);
    }

    [Fact]
    public async Task Keys_the_rules_refuse_never_reach_the_delegate()
    {
        // Each refusal text differs from what a throwing delegate would produce, so an exact match
        // proves the rule stopped the request before the delegate ran.
        OrderDto Never(string _) => throw new Exception("the delegate ran");

        // A whitespace key counts as missing, the same as null.
        Refused(service.FindBy(new() { Id = " " }, Never), "Không có Id OrderDto để tìm!");
        Refused(service.FindMany(new() { Id = null }, _ => throw new Exception()), "Không có OrderDto > Customer để tìm!");
        Refused(service.FindMany(new() { Id = "" }, _ => throw new Exception()), "Không có Id OrderDto để xóa!");
        // An empty Ids array is refused here, unlike the allowAll call in B5.
        Refused(service.FindRange(new() { Ids = [] }), "Không có các Ids OrderDto để tìm!");
        Refused(service.DeleteRange(new() { Ids = [] }), "Không có các dữ liệu OrderDto để xóa!");
        Refused(service.Create(new() { Data = null }), "Không có dữ liệu OrderDto để thêm!");
        // A batch whose lists are all empty or null has nothing to change.
        Refused(service.SaveRange(new() { CreateData = [], DeleteIds = null }), "Không có các dữ liệu OrderDto để thay đổi!");
        // One blank delete key refuses the whole batch, even though the create data is valid.
        Refused(service.SaveRangeByKeys(new() { CreateData = [new OrderDto { Customer = "C" }], DeleteIds = [" "] }), "Không có Id OrderDto để xóa!");
        Refused(await service.SaveRangeAsync<MDtoRequestRanges<OrderDto, string>, MDtoResponseRanges<OrderDto>, string>(new() { DeleteIds = [" "] }, _ => throw new Exception("the delegate ran")), "Không có Id OrderDto để xóa!");
        Refused(await service.SaveRangeAsync<MMinRequestRangesString, string>(new() { DI = [" "] }, _ => throw new Exception("the delegate ran"), OrderService.Json), "Không có Id OrderDto để xóa!");
    }

    [Fact]
    public async Task A_required_member_left_empty_stops_the_save()
    {
        var seeded = Seed("A");
        var empty = new OrderDto { Id = seeded[0].Id, Customer = "" };

        var created = service.Create(new() { Data = new OrderDto() });
        Assert.False(created.IsSuccess);
        Assert.Contains("Customer", created.Message);
        Assert.False((await service.CreateAsync(new() { Data = new OrderDto() })).IsSuccess);
        Assert.False(service.Update(new() { Data = empty }).IsSuccess);
        // One invalid item among valid ones fails the whole range, so "B" is not stored either.
        Assert.False(service.CreateRange(new() { Data = [new OrderDto { Customer = "B" }, new OrderDto()] }).IsSuccess);
        Assert.False(service.SaveRange(new() { CreateData = [new OrderDto { Customer = "C" }], UpdateData = [empty] }).IsSuccess);
        // "{}" becomes an OrderDto with no Customer, which the same rule refuses.
        Assert.False((await service.SaveJsonAsync(new() { CD = ["{}"] })).IsSuccess);

        // Only the seeded row remains, still named "A", because the update with an empty name was
        // refused.
        Assert.Equal(["A"], db.Stored());
    }

    [Fact]
    public async Task A_delegate_that_finds_nothing_gives_a_not_found_reply()
    {
        // A lookup that finds nothing gives a not-found reply that quotes the key or the column
        // and value.
        Refused(service.Find(new() { Id = 99 }), "Không tìm thấy OrderDto: 99");
        Refused(service.FindBy(new() { Id = "Z" }), "Không tìm thấy OrderDto theo Customer = Z");
        Refused(service.GetCustomer(new() { Id = 99 }), "Không tìm thấy Customer OrderDto: 99");
        Refused(service.Delete(new() { Id = 99 }), "Không tìm thấy OrderDto: 99");
        Refused(await service.DeleteAsync(new() { Id = 99 }), "Không tìm thấy OrderDto: 99");
    }
}
