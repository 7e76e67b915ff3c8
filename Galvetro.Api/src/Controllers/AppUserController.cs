/*
 * Lists, creates, fully replaces and deletes application users through AlarmLogDbContext; there is
 * no action that reads a single user.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Galvetro.Api.Data;
using Galvetro.Api.Models;

namespace Galvetro.Api.Controllers;

[ApiController]
[Route("api/users")]
public class AppUserController : ControllerBase
{
    private readonly AlarmLogDbContext _db;

    public AppUserController(AlarmLogDbContext db)
    {
        _db = db;
    }

    [HttpGet]
    public async Task<ActionResult<List<AppUser>>> GetAll()
    {
        return await _db.AppUsers.ToListAsync();
    }

    [HttpPost]
    public async Task<ActionResult<AppUser>> Create(AppUser user)
    {
        _db.AppUsers.Add(user);
        await _db.SaveChangesAsync();
        // With no per-id read action, the 201 response's Location points at the list route.
        return CreatedAtAction(nameof(GetAll), null, user);
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Update(int id, AppUser user)
    {
        // A route id that differs from the body's Id gives 400 before any write.
        if (id != user.Id) return BadRequest();
        _db.Entry(user).State = EntityState.Modified;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(int id)
    {
        var user = await _db.AppUsers.FindAsync(id);
        // An unknown id gives 404 rather than a silent success.
        if (user == null) return NotFound();
        _db.AppUsers.Remove(user);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
