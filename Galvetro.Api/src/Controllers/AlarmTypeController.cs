/*
 * Serves create, read, update and delete of alarm types through AlarmLogDbContext. Creating a type
 * also schedules its first alarm entry, due IntervalDays after today. Reads and deletes look rows
 * up by primary key, while updates attach the client's whole object as modified.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Galvetro.Api.Data;
using Galvetro.Api.Models;

namespace Galvetro.Api.Controllers;

[ApiController]
[Route("api/alarm-types")]
public class AlarmTypeController : ControllerBase
{
    private readonly AlarmLogDbContext _db;

    public AlarmTypeController(AlarmLogDbContext db)
    {
        _db = db;
    }

    [HttpGet]
    public async Task<ActionResult<List<AlarmType>>> GetAll()
    {
        return await _db.AlarmTypes.ToListAsync();
    }

    [HttpGet("{id}")]
    public async Task<ActionResult<AlarmType>> Get(int id)
    {
        var alarmType = await _db.AlarmTypes.FindAsync(id);
        if (alarmType == null) return NotFound();
        return alarmType;
    }

    [HttpPost]
    public async Task<ActionResult<AlarmType>> Create(AlarmType alarmType)
    {
        _db.AlarmTypes.Add(alarmType);
        // Saving here first assigns alarmType.Id, which the entry needs as its foreign key. For
        // example, IntervalDays 14 gives a DueDate 14 days from today at midnight.
        await _db.SaveChangesAsync();

        // Create initial alarm entry for this type
        var entry = new AlarmEntry
        {
            AlarmTypeId = alarmType.Id,
            DueDate = DateTime.Today.AddDays(alarmType.IntervalDays),
            Status = AlarmStatus.Open,
            CreatedAt = DateTime.Now
        };
        _db.AlarmEntries.Add(entry);
        await _db.SaveChangesAsync();

        // Returns 201 with a Location header that points at Get for the new id.
        return CreatedAtAction(nameof(Get), new { id = alarmType.Id }, alarmType);
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Update(int id, AlarmType alarmType)
    {
        // A route id that differs from the body's Id gives 400 before any database work.
        if (id != alarmType.Id) return BadRequest();
        // Marking the entity Modified overwrites every column from the request body, including
        // fields the client left at their defaults.
        _db.Entry(alarmType).State = EntityState.Modified;
        await _db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(int id)
    {
        var alarmType = await _db.AlarmTypes.FindAsync(id);
        if (alarmType == null) return NotFound();
        _db.AlarmTypes.Remove(alarmType);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
