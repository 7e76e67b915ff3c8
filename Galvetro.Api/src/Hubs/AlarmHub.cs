using Microsoft.AspNetCore.SignalR;

namespace Galvetro.Api.Hubs;

/// <summary>
/// Only the server sends on this hub (AlarmChecked, AlarmStatusUpdate), so it has no methods.
/// </summary>
public class AlarmHub : Hub
{
}
