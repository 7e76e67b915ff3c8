/*
 * Creates, lists, updates and deletes a user through the API. It checks that an omitted role comes
 * back as Operator and that roles are sent and returned as enum names.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace Galvetro.Api.Tests;

public class UserTests
{
    [Fact]
    public async Task Create_DefaultsToOperator_Update_Delete()
    {
        await using var host = await ApiHost.StartAsync();
        var client = host.Client;

        // Only name is posted, so role keeps its default value 0, the first UserRole member,
        // Operator.
        var created = await client.PostAsJsonAsync("api/users", new { name = "Ann" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

        var listed = Assert.Single((await client.GetFromJsonAsync<JsonElement>("api/users")).EnumerateArray());
        Assert.Equal("Ann", listed.GetProperty("name").GetString());
        Assert.Equal("Operator", listed.GetProperty("role").GetString());

        // A body whose id differs from the route id is refused with 400.
        var mismatch = await client.PutAsJsonAsync($"api/users/{id}", new { id = id + 1, name = "Ann" });
        Assert.Equal(HttpStatusCode.BadRequest, mismatch.StatusCode);
        // The role is sent as the name Admin, and the list below expects it back in the same form.
        var updated = await client.PutAsJsonAsync($"api/users/{id}", new { id, name = "Ann", role = "Admin" });
        Assert.Equal(HttpStatusCode.NoContent, updated.StatusCode);
        listed = Assert.Single((await client.GetFromJsonAsync<JsonElement>("api/users")).EnumerateArray());
        Assert.Equal("Admin", listed.GetProperty("role").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"api/users/{id}")).StatusCode);
        // A repeat delete returns 404, and the list is empty afterwards.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/users/{id}")).StatusCode);
        Assert.Empty((await client.GetFromJsonAsync<JsonElement>("api/users")).EnumerateArray());
    }
}
