// Stand-in for the app's backend: the routes of Interfaces/IWelviTroerverApi.RestRoutes.cs (REST routes, headers
// deviceId/accessToken/customerId) and Interfaces/IGoogleCloudFunctionsApi.cs, the push callback routes
// (/event/...), the raw /api/tracking/stop, the upload links it hands out, and a test-only SMS outbox.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    public static class Api
    {
        private static readonly string[] ListedTypes = { "alert", "alarm", "sos", "missionAlarm" };

        private class Caller
        {
            public Session Session;
            public UserData User;
            public CustomerData Customer;
        }

        // ---- request bodies (read case-insensitively; the app sends camelCase or PascalCase) ----
        private class RequestCodeBody { public string DeviceId { get; set; } public string Msisdn { get; set; } }
        private class VerifyBody { public string Msisdn { get; set; } public string DeviceId { get; set; } public string Code { get; set; } }
        private class PagingBody { public int PageIdx { get; set; } public int RowCount { get; set; } }
        private class CommentBody { public string Message { get; set; } public List<AttachmentData> Attachments { get; set; } }
        private class TimelineBody { public long AlertId { get; set; } public PagingBody Paging { get; set; } }
        private class SosBody { public string Message { get; set; } public PositionData Position { get; set; } public string Place { get; set; } public bool Silent { get; set; } }
        private class UpdateBody { public string Message { get; set; } public bool Complete { get; set; } }
        private class SendAlertBody { public string Title { get; set; } public string Message { get; set; } public TargetData Target { get; set; } public bool Silent { get; set; } }
        private class SubscribersBody { public TargetData AlertTarget { get; set; } public PagingBody Paging { get; set; } }
        private class DeviceTokenBody { public string DeviceId { get; set; } public string PushToken { get; set; } public double AppVersion { get; set; } }
        private class SosListBody { public SosListData Sos { get; set; } }
        private class SosListData { public List<SosContactData> Contacts { get; set; } }
        private class ConferenceBody { public long TeamId { get; set; } }
        private class PositioningBody { public string Reason { get; set; } public TargetData Target { get; set; } }
        private class MissionBody { public string Title { get; set; } public string Description { get; set; } public string Start { get; set; } public string End { get; set; } public string Remind { get; set; } }
        private class TrackResultBody { public PositionData Position { get; set; } public string PositionTS { get; set; } public long TrackingId { get; set; } }
        private class TrackMeBody { public List<long> TrackingSubscriberIds { get; set; } public string DeviceId { get; set; } public TrackResultBody InitialPosition { get; set; } }
        private class TraceBody { public long TrackingId { get; set; } public string DeviceId { get; set; } }
        private class ScenarioSendBody { public PositionData Position { get; set; } public string AlertTitle { get; set; } public string AlertBody { get; set; } }
        private class AckBody { public string DeviceId { get; set; } public string MessageId { get; set; } public PositionData Position { get; set; } public long AlertId { get; set; } }

        public static void Map(WebApplication app, Store s)
        {
            // ---- availability, login ----
            app.MapGet("/", () => Results.Ok());

            app.MapPost("/api/devices/register", async (HttpContext ctx) =>
            {
                var body = await Body<RequestCodeBody>(ctx);
                var msisdn = Store.NormalizeMsisdn(body.Msisdn);
                lock (s.Gate)
                {
                    var user = s.Users.FirstOrDefault(u => Store.NormalizeMsisdn(u.Mobile) == msisdn);
                    if (string.IsNullOrEmpty(msisdn) || user == null)
                    {
                        return Results.NotFound(new { error = "profile not found" });
                    }
                    var issued = new IssuedCode { Msisdn = msisdn, Code = s.NewCode(), DeviceId = body.DeviceId, Issued = DateTime.UtcNow };
                    s.Codes[msisdn] = issued;
                    s.Outbox.Add(issued);
                    Console.WriteLine($"[sms] to {msisdn}: your code is {issued.Code}");
                    return Results.Ok();
                }
            });

            app.MapPost("/api/devices/verify", async (HttpContext ctx) =>
            {
                var body = await Body<VerifyBody>(ctx);
                var msisdn = Store.NormalizeMsisdn(body.Msisdn);
                var code = body.Code;
                var deviceId = body.DeviceId;
                lock (s.Gate)
                {
                    var issued = s.Codes.TryGetValue(msisdn ?? "", out var byNumber) ? byNumber : null;
                    if (issued == null || string.IsNullOrEmpty(code) || code.Trim() != issued.Code)
                    {
                        return Results.Json(new { error = "wrong code" }, Store.Json, statusCode: StatusCodes.Status401Unauthorized);
                    }
                    s.Codes.Remove(issued.Msisdn);
                    var user = s.Users.First(u => Store.NormalizeMsisdn(u.Mobile) == issued.Msisdn);
                    deviceId = deviceId ?? issued.DeviceId;
                    if (!string.IsNullOrEmpty(deviceId) && user.Devices.All(d => d.Id != deviceId))
                    {
                        // A phone belongs to the one user who last logged in on it.
                        foreach (var other in s.Users)
                            other.Devices.RemoveAll(d => d.Id == deviceId);
                        user.Devices.Add(new DeviceData { Id = deviceId, Name = "Phone", Os = "android" });
                    }
                    var session = new Session { Token = Guid.NewGuid().ToString("N"), UserId = user.UserId, DeviceId = deviceId };
                    s.Sessions[session.Token] = session;
                    return Results.Json(new
                    {
                        accessToken = session.Token,
                        accountStatus = "active",
                        userName = user.Name,
                        userEmail = user.Email,
                        customers = user.CustomerIds.Select(id => CustomerJson(s.Customer(id))).ToList()
                    }, Store.Json);
                }
            });

            // Test-only: the stand-in's SMS outbox (the codes it has sent), so a host or test can log in.
            app.MapGet("/test/codes/{msisdn}", (string msisdn) =>
            {
                var last = s.LastCode(Uri.UnescapeDataString(msisdn));
                return last == null ? Results.NotFound() : Results.Json(new { msisdn = last.Msisdn, code = last.Code, issued = last.Issued }, Store.Json);
            });

            // Test-only: the pushes the stand-in would have sent to a device (the FCM data keys).
            app.MapGet("/test/pushes/{deviceId}", (string deviceId) =>
            {
                lock (s.Gate)
                {
                    return Results.Json(s.Pushes.Where(p => p.DeviceId == deviceId).ToList(), Store.Json);
                }
            });

            // ---- alerts ----
            app.MapGet("/api/alerts/mine", (HttpContext ctx) => Run(s, ctx, c =>
                AlertList(s, c, ctx, s.Alerts.Where(a => a.CustomerId == c.Customer.Id && (a.UserId == c.User.UserId || a.Messages.Any(m => m.UserId == c.User.UserId))))));

            app.MapGet("/api/alerts/all", (HttpContext ctx) => Run(s, ctx, c =>
                !c.User.IsAdmin ? Results.StatusCode(403) : AlertList(s, c, ctx, s.Alerts.Where(a => a.CustomerId == c.Customer.Id))));

            app.MapGet("/api/alerts/{id:long}", (HttpContext ctx, long id) => Run(s, ctx, c =>
            {
                var alert = VisibleAlert(s, c, id);
                return alert == null ? Results.NotFound() : Results.Json(AlertInfoJson(s, ctx, alert), Store.Json);
            }));

            app.MapGet("/api/alerts/{alertId:long}/comments", (HttpContext ctx, long alertId) => Run(s, ctx, c =>
            {
                var alert = VisibleAlert(s, c, alertId);
                if (alert == null)
                {
                    return Results.NotFound();
                }
                int page = QueryInt(ctx, "Page", 1), size = QueryInt(ctx, "PageSize", 50);
                var items = alert.Timeline.OrderByDescending(t => t.Created).ToList();
                return Results.Json(new
                {
                    pageCount = PageCount(items.Count, size),
                    timelineItems = Page(items, page, size).Select(t => new
                    {
                        timelineId = t.TimelineId, alertId = t.AlertId, created = t.Created, messageType = t.MessageType,
                        userId = t.UserId, userName = t.UserName, userProfilePhoto = t.UserProfilePhoto, message = t.Message,
                        attachments = t.Attachments.Select(x => AttachmentJson(s, ctx, x)).ToList()
                    }).ToList()
                }, Store.Json);
            }));

            app.MapPost("/api/alerts/{alertId:long}/comments", async (HttpContext ctx, long alertId) =>
            {
                var body = await Body<CommentBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var alert = VisibleAlert(s, c, alertId);
                    if (alert == null)
                    {
                        return Results.NotFound();
                    }
                    AddTimeline(s, alert, c.User, "comment", body.Message, body.Attachments);
                    s.PushToRecipients(alert, c.User, "comment", body.Message);
                    return Results.Ok();
                });
            });

            app.MapPost("/device/getAlertMessages", async (HttpContext ctx) =>
            {
                var body = await Body<TimelineBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var alert = VisibleAlert(s, c, body.AlertId);
                    if (alert == null)
                    {
                        return Results.NotFound();
                    }
                    int rows = body.Paging?.RowCount > 0 ? body.Paging.RowCount : 1000;
                    int skip = Math.Max(0, body.Paging?.PageIdx ?? 0) * rows;
                    return Results.Json(new
                    {
                        pageCount = PageCount(alert.Messages.Count, rows),
                        messages = alert.Messages.Skip(skip).Take(rows).Select(MessageJson).ToList()
                    }, Store.Json);
                });
            });

            app.MapGet("/api/alerts/{alertId:long}/comments/attachmentUploadUrl/{extension}", (HttpContext ctx, long alertId, string extension) => Run(s, ctx, c =>
            {
                if (VisibleAlert(s, c, alertId) == null)
                {
                    return Results.NotFound();
                }
                var slot = NewUpload(s, c.User, $"{alertId}-{Guid.NewGuid():N}.{extension.TrimStart('.')}", false);
                return Results.Json(new { key = slot.Key, presignedUrl = UploadUrl(ctx, slot.Key) }, Store.Json);
            }));

            app.MapPost("/api/alerts/sos", async (HttpContext ctx) =>
            {
                var body = await Body<SosBody>(ctx);
                return Run(s, ctx, c =>
                {
                    // An SOS goes to the customer's administrators, and by SMS to the sender's SOS contacts.
                    var admins = s.Admins(c.Customer.Id, c.User.UserId);
                    c.Customer.Settings.TryGetValue("emergencyText", out var emergencyText);
                    var alert = s.AddAlert(new AlertRecord
                    {
                        AlertType = "sos", CustomerId = c.Customer.Id, UserId = c.User.UserId, Title = "SOS",
                        Message = string.IsNullOrWhiteSpace(body.Message) ? emergencyText : body.Message,
                        Position = body.Position, Place = body.Place, Silent = body.Silent,
                        Target = new TargetData { Users = admins.Select(u => u.UserId).ToList() }
                    }, admins, BaseUrl(ctx));
                    foreach (var contact in c.User.Sos)
                    {
                        alert.Messages.Add(new MessageData
                        {
                            MessageId = s.NextId(), UserName = contact.Key, DeviceId = contact.Value, DeviceName = contact.Value,
                            Channel = "sms", Status = "sent", SentTs = alert.SentTs, UpdateTs = alert.SentTs
                        });
                    }
                    return Results.Json(new { alertId = alert.AlertId }, Store.Json);
                });
            });

            app.MapPost("/api/alerts/{alertId:long}/comments/update", async (HttpContext ctx, long alertId) =>
            {
                var body = await Body<UpdateBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var alert = VisibleAlert(s, c, alertId);
                    if (alert == null)
                    {
                        return Results.NotFound();
                    }
                    if (alert.UserId != c.User.UserId && !c.User.IsAdmin)
                    {
                        return Results.StatusCode(403);
                    }
                    AddTimeline(s, alert, c.User, "update", body.Message, null);
                    s.PushToRecipients(alert, c.User, "update", body.Message);
                    if (body.Complete)
                    {
                        alert.Status = "completed";
                    }
                    return Results.Ok();
                });
            });

            app.MapDelete("/api/alerts/{id:long}", (HttpContext ctx, long id) => Run(s, ctx, c =>
            {
                var alert = VisibleAlert(s, c, id);
                if (alert == null)
                {
                    return Results.NotFound();
                }
                if (alert.UserId != c.User.UserId && !c.User.IsAdmin)
                {
                    return Results.StatusCode(403);
                }
                s.Alerts.Remove(alert);
                return Results.Ok();
            }));

            app.MapPost("/api/alerts/alert", async Task<IResult> (HttpContext ctx) => SendAlert(s, ctx, "alert", await Body<SendAlertBody>(ctx)));
            app.MapPost("/api/alerts/alarm", async Task<IResult> (HttpContext ctx) => SendAlert(s, ctx, "alarm", await Body<SendAlertBody>(ctx)));

            app.MapPost("/api/alerts/target", async (HttpContext ctx) =>
            {
                var body = await Body<SubscribersBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var users = s.ResolveTarget(c.Customer.Id, body.AlertTarget);
                    int rows = body.Paging?.RowCount > 0 ? body.Paging.RowCount : 100;
                    return Results.Json(new { total = users.Count, users = Page(users, body.Paging?.PageIdx ?? 1, rows).Select(SimpleUserJson).ToList() }, Store.Json);
                });
            });

            // ---- teams, profile, customer ----
            app.MapGet("/api/teams/mine", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new { teams = s.Teams.Where(t => t.CustomerId == c.Customer.Id && t.UserIds.Contains(c.User.UserId)).Select(t => TeamJson(s, t, QueryInt(ctx, "ProfilePhotosCount", 0))).ToList() }, Store.Json)));

            app.MapGet("/api/teams", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new { teams = s.Teams.Where(t => t.CustomerId == c.Customer.Id).Select(t => TeamJson(s, t, QueryInt(ctx, "ProfilePhotosCount", 0))).ToList() }, Store.Json)));

            app.MapGet("/api/teams/unique-member-count", (HttpContext ctx) => Run(s, ctx, c =>
            {
                var ids = QueryLongs(ctx, "Ids");
                var count = s.Teams.Where(t => t.CustomerId == c.Customer.Id && ids.Contains(t.TeamId)).SelectMany(t => t.UserIds).Distinct().Count();
                return Results.Json(new { memberCount = count }, Store.Json);
            }));

            app.MapGet("/api/teams/{id:long}", (HttpContext ctx, long id) => Run(s, ctx, c =>
            {
                var team = s.Teams.FirstOrDefault(t => t.TeamId == id && t.CustomerId == c.Customer.Id);
                if (team == null)
                {
                    return Results.NotFound();
                }
                var members = team.UserIds.Select(s.User).Where(u => u != null).ToList();
                return Results.Json(new
                {
                    team = new
                    {
                        teamId = team.TeamId, name = team.Name, description = team.Description, memberCount = members.Count.ToString(),
                        members = members.Select(u => new { userId = u.UserId, name = u.Name, email = u.Email, mobile = u.Mobile, profilePhoto = u.ProfilePhoto }).ToList()
                    }
                }, Store.Json);
            }));

            app.MapPost("/api/teams/conference", async (HttpContext ctx) =>
            {
                var body = await Body<ConferenceBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var team = s.Teams.FirstOrDefault(t => t.TeamId == body.TeamId && t.CustomerId == c.Customer.Id);
                    if (team == null)
                    {
                        return Results.NotFound();
                    }
                    s.Calls.Add($"{DateTime.UtcNow:o} user {c.User.UserId} called team {team.TeamId}");
                    return Results.Ok();
                });
            });

            app.MapGet("/api/me", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new
                {
                    profile = new
                    {
                        userId = c.User.UserId, name = c.User.Name, email = c.User.Email, mobile = c.User.Mobile, role = c.User.Role,
                        profilePhoto = c.User.ProfilePhoto, activeTrackingId = c.User.ActiveTrackingId,
                        sos = new { contacts = c.User.Sos.Select(x => new { key = x.Key, value = x.Value }).ToList() }
                    },
                    customers = c.User.CustomerIds.Select(id => CustomerJson(s.Customer(id))).ToList(),
                    customer = CustomerJson(c.Customer),
                    devices = c.User.Devices.Select(d => new { id = d.Id, created = d.Created, updated = d.Updated, name = d.Name, os = d.Os, pushToken = d.PushToken, appVersion = d.AppVersion?.ToString(System.Globalization.CultureInfo.InvariantCulture) }).ToList(),
                    teams = s.Teams.Where(t => t.CustomerId == c.Customer.Id && t.UserIds.Contains(c.User.UserId)).Select(t => TeamJson(s, t, 0)).ToList(),
                    pendingInvites = new object[0]
                }, Store.Json)));

            app.MapGet("/api/me/profilePhotoUploadLink", (HttpContext ctx) => Run(s, ctx, c =>
            {
                var slot = NewUpload(s, c.User, $"profile-{c.User.UserId}-{Guid.NewGuid():N}.jpg", true);
                return Results.Json(new { key = slot.Key, presignedUrl = UploadUrl(ctx, slot.Key) }, Store.Json);
            }));

            app.MapPut("/api/devices", async (HttpContext ctx) =>
            {
                var body = await Body<DeviceTokenBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var id = string.IsNullOrEmpty(body.DeviceId) ? c.Session.DeviceId : body.DeviceId;
                    var device = c.User.Devices.FirstOrDefault(d => d.Id == id);
                    if (device == null)
                    {
                        device = new DeviceData { Id = id, Name = "Phone", Os = "android" };
                        c.User.Devices.Add(device);
                    }
                    device.PushToken = body.PushToken;
                    device.AppVersion = body.AppVersion;
                    device.Updated = DateTime.UtcNow;
                    return Results.Ok();
                });
            });

            app.MapDelete("/api/devices/{id}", (HttpContext ctx, string id) => Run(s, ctx, c =>
                c.User.Devices.RemoveAll(d => d.Id == id) > 0 ? Results.Ok() : Results.NotFound()));

            app.MapPut("/api/sosContacts", async (HttpContext ctx) =>
            {
                var body = await Body<SosListBody>(ctx);
                return Run(s, ctx, c =>
                {
                    c.User.Sos = body.Sos?.Contacts ?? new List<SosContactData>();
                    return Results.Ok();
                });
            });

            app.MapGet("/api/customer/memberCount", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new { memberCount = s.CustomerUsers(c.Customer.Id).Count() }, Store.Json)));

            app.MapGet("/api/features/app", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new { appMenu = c.Customer.AppMenu, appTeamMenu = c.Customer.AppTeamMenu }, Store.Json)));

            app.MapGet("/api/features/web", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new { webMenu = c.Customer.WebFeatures }, Store.Json)));

            app.MapGet("/api/customerSettings", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(c.Customer.Settings, Store.Json)));

            app.MapGet("/api/users/by-ids", (HttpContext ctx) => Run(s, ctx, c =>
            {
                var ids = QueryLongs(ctx, "Ids");
                return Results.Json(new { users = s.CustomerUsers(c.Customer.Id).Where(u => ids.Contains(u.UserId)).Select(SimpleUserJson).ToList() }, Store.Json);
            }));

            app.MapGet("/api/users", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new { users = Page(s.CustomerUsers(c.Customer.Id).ToList(), QueryInt(ctx, "Page", 1), QueryInt(ctx, "PageSize", 1000)).Select(SimpleUserJson).ToList() }, Store.Json)));

            // ---- positionings ----
            app.MapPost("/api/positionings", async (HttpContext ctx) =>
            {
                var body = await Body<PositioningBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var alert = s.AddAlert(new AlertRecord
                    {
                        AlertType = "position", CustomerId = c.Customer.Id, UserId = c.User.UserId, Title = "Positioning",
                        Message = body.Reason, Reason = body.Reason, Target = body.Target ?? new TargetData()
                    }, s.ResolveTarget(c.Customer.Id, body.Target), BaseUrl(ctx));
                    return Results.Json(new { alertId = alert.AlertId }, Store.Json);
                });
            });

            app.MapGet("/api/positionings/mine", (HttpContext ctx) => Run(s, ctx, c =>
            {
                // The caller's positioning log: the positionings that located the caller (who and why).
                var list = s.Alerts.Where(a => a.AlertType == "position" && a.CustomerId == c.Customer.Id && a.Messages.Any(m => m.UserId == c.User.UserId)).OrderByDescending(a => a.SentTs).ToList();
                int size = QueryInt(ctx, "PageSize", 50);
                return Results.Json(new
                {
                    pageCount = PageCount(list.Count, size),
                    positionings = Page(list, QueryInt(ctx, "Page", 1), size).Select(a => new
                    {
                        alertId = a.AlertId, userId = a.UserId, userName = s.User(a.UserId)?.Name, profilePhoto = s.User(a.UserId)?.ProfilePhoto,
                        reason = a.Reason, status = a.Messages.Any(m => m.Status == "sent") ? "active" : "completed",
                        simulationMode = a.SimulationMode, sentTS = a.SentTs
                    }).ToList()
                }, Store.Json);
            }));

            app.MapGet("/api/positionings/{positioningId:long}/stats/users", (HttpContext ctx, long positioningId) => Run(s, ctx, c =>
            {
                var alert = VisibleAlert(s, c, positioningId);
                return alert == null ? Results.NotFound() : Results.Json(Stats(alert.Messages.GroupBy(m => m.UserId).Select(g => BestStatus(g.Select(m => m.Status)))), Store.Json);
            }));

            app.MapGet("/api/positionings/{positioningId:long}/stats/devices", (HttpContext ctx, long positioningId) => Run(s, ctx, c =>
            {
                var alert = VisibleAlert(s, c, positioningId);
                return alert == null ? Results.NotFound() : Results.Json(Stats(alert.Messages.Select(m => m.Status)), Store.Json);
            }));

            app.MapGet("/api/positionings/{positioningId:long}/devices", (HttpContext ctx, long positioningId) => Run(s, ctx, c =>
            {
                var alert = VisibleAlert(s, c, positioningId);
                if (alert == null)
                {
                    return Results.NotFound();
                }
                string status = ctx.Request.Query["Status"];
                return Results.Json(new
                {
                    devices = alert.Messages.Where(m => string.IsNullOrEmpty(status) || string.Equals(m.Status, status, StringComparison.OrdinalIgnoreCase)).Select(m => new
                    {
                        deviceId = m.DeviceId, deviceName = m.DeviceName, deviceOS = m.DeviceOS, userId = m.UserId, userName = m.UserName,
                        messageId = m.MessageId, status = m.Status, channel = m.Channel, sentTS = m.SentTs, updateTS = m.UpdateTs, position = m.Position
                    }).ToList()
                }, Store.Json);
            }));

            // ---- missions ----
            app.MapGet("/api/missions/mine/active", (HttpContext ctx) => Run(s, ctx, c =>
            {
                FireMissionAlarms(s, BaseUrl(ctx));
                return Results.Json(new { missions = s.Missions.Where(m => m.UserId == c.User.UserId && m.CustomerId == c.Customer.Id && m.Status == "active").Select(MissionJson).ToList() }, Store.Json);
            }));

            app.MapPost("/api/missions", async (HttpContext ctx) =>
            {
                var body = await Body<MissionBody>(ctx);
                return Run(s, ctx, c =>
                {
                    if (!TryTime(body.Start, out var start) || !TryTime(body.End, out var end))
                    {
                        return Results.BadRequest(new { error = "start and end are required" });
                    }
                    TryTime(body.Remind, out var remind);
                    var mission = new MissionData
                    {
                        Id = s.NextId(), UserId = c.User.UserId, CustomerId = c.Customer.Id, Title = body.Title, Description = body.Description,
                        Start = start, End = end, Remind = remind, Created = DateTime.UtcNow, StartedBy = c.User.UserId
                    };
                    s.Missions.Add(mission);
                    return Results.Json(new { missionId = mission.Id, alertId = mission.Id }, Store.Json);
                });
            });

            app.MapPut("/api/missions/{id:long}/finish", (HttpContext ctx, long id) => Run(s, ctx, c =>
            {
                var mission = s.Missions.FirstOrDefault(m => m.Id == id && m.CustomerId == c.Customer.Id && m.Status == "active");
                if (mission == null)
                {
                    return Results.NotFound();
                }
                mission.Status = "finished";
                mission.Finished = DateTime.UtcNow;
                mission.FinishedBy = c.User.UserId;
                return Results.Ok();
            }));

            app.MapPut("/api/missions/{id:long}", async (HttpContext ctx, long id) =>
            {
                var body = await Body<MissionBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var mission = s.Missions.FirstOrDefault(m => m.Id == id && m.CustomerId == c.Customer.Id && m.Status == "active");
                    if (mission == null)
                    {
                        return Results.NotFound();
                    }
                    mission.Title = body.Title ?? mission.Title;
                    mission.Description = body.Description ?? mission.Description;
                    if (TryTime(body.Start, out var start)) mission.Start = start;
                    if (TryTime(body.End, out var end)) mission.End = end;
                    if (TryTime(body.Remind, out var remind)) mission.Remind = remind;
                    mission.Updated = DateTime.UtcNow;
                    return Results.Ok();
                });
            });

            app.MapGet("/api/missionSubscribers", (HttpContext ctx) => Run(s, ctx, c =>
            {
                var admins = s.CustomerUsers(c.Customer.Id).Where(u => u.IsAdmin).ToList();
                return Results.Json(new { subscribers = admins.Select(u => new { id = u.UserId, name = u.Name, profilePhoto = u.ProfilePhoto }).ToList(), subscribersSet = admins.Count > 0 }, Store.Json);
            }));

            // ---- tracking ----
            app.MapPost("/api/tracking/start", async (HttpContext ctx) =>
            {
                var body = await Body<TrackMeBody>(ctx);
                return Run(s, ctx, c =>
                {
                    foreach (var old in s.Trackings.Where(t => t.UserId == c.User.UserId && t.Active))
                    {
                        old.Active = false;
                    }
                    var subscribers = s.CustomerUsers(c.Customer.Id).Where(u => (body.TrackingSubscriberIds ?? new List<long>()).Contains(u.UserId)).ToList();
                    var tracking = new TrackingData
                    {
                        TrackingId = s.NextId(), UserId = c.User.UserId, CustomerId = c.Customer.Id, Created = DateTime.UtcNow,
                        DeviceId = string.IsNullOrEmpty(body.DeviceId) ? c.Session.DeviceId : body.DeviceId,
                        SubscriberIds = subscribers.Select(u => u.UserId).ToList()
                    };
                    tracking.TrackingAlertId = s.AddAlert(new AlertRecord { AlertType = "userTracking", CustomerId = c.Customer.Id, UserId = c.User.UserId, Title = "Tracking", Message = c.User.Name }, new List<UserData>(), BaseUrl(ctx)).AlertId;
                    tracking.SubscriberAlertId = s.AddAlert(new AlertRecord
                    {
                        AlertType = "trackingSubscriberNotification", CustomerId = c.Customer.Id, UserId = c.User.UserId, Title = "Tracking", Message = c.User.Name,
                        Target = new TargetData { Users = tracking.SubscriberIds.ToList() }
                    }, subscribers, BaseUrl(ctx)).AlertId;
                    if (body.InitialPosition?.Position != null)
                    {
                        AddTrack(s, tracking, body.InitialPosition);
                    }
                    s.Trackings.Add(tracking);
                    c.User.ActiveTrackingId = tracking.TrackingId;
                    return Results.Json(new { trackingId = tracking.TrackingId, trackingAlertId = tracking.TrackingAlertId, subscriberAlertId = tracking.SubscriberAlertId }, Store.Json);
                });
            });

            // Both the Refit StopTrackingMe and App.SendStopTrack's raw post (text/plain JSON) come here.
            app.MapPost("/api/tracking/stop", async (HttpContext ctx) =>
            {
                var body = await Body<TraceBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var tracking = s.Trackings.FirstOrDefault(t => t.TrackingId == body.TrackingId && t.UserId == c.User.UserId && t.Active);
                    if (tracking == null)
                    {
                        return Results.NotFound();
                    }
                    tracking.Active = false;
                    if (c.User.ActiveTrackingId == tracking.TrackingId)
                    {
                        c.User.ActiveTrackingId = -1;
                    }
                    return Results.Ok();
                });
            });

            app.MapGet("/api/tracking/subscriptions", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new
                {
                    subscriptions = s.Trackings.Where(t => t.Active && t.SubscriberIds.Contains(c.User.UserId)).Select(t => new
                    {
                        id = t.TrackingId, trackedUserId = t.UserId, trackedUserName = s.User(t.UserId)?.Name, profilePhoto = s.User(t.UserId)?.ProfilePhoto, created = t.Created
                    }).ToList()
                }, Store.Json)));

            app.MapGet("/api/tracking/{id:long}", (HttpContext ctx, long id) => Run(s, ctx, c =>
            {
                var t = s.Trackings.FirstOrDefault(x => x.TrackingId == id && (x.UserId == c.User.UserId || x.SubscriberIds.Contains(c.User.UserId) || (c.User.IsAdmin && x.CustomerId == c.Customer.Id)));
                if (t == null)
                {
                    return Results.NotFound();
                }
                var owner = s.User(t.UserId);
                return Results.Json(new
                {
                    alertId = t.TrackingAlertId, deviceId = t.DeviceId, deviceName = owner?.Devices.FirstOrDefault(d => d.Id == t.DeviceId)?.Name,
                    msisdn = owner?.Mobile, userName = owner?.Name, active = t.Active,
                    tracks = t.Tracks.OrderBy(x => x.LocTime).Select(x => new { id = x.Id, lat = x.Lat, lng = x.Lng, radius = x.Radius, locTime = x.LocTime, updated = x.Updated }).ToList()
                }, Store.Json);
            }));

            // ---- scenarios ----
            app.MapGet("/api/scenarios/customer", (HttpContext ctx) => Run(s, ctx, c =>
                Results.Json(new { scenarios = s.Scenarios.Where(x => x.CustomerId == c.Customer.Id).OrderBy(x => x.SortIndex).Select(x => ScenarioJson(s, ctx, x)).ToList() }, Store.Json)));

            app.MapGet("/api/scenarios/customer/top/{count:int}", (HttpContext ctx, int count) => Run(s, ctx, c =>
                Results.Json(new { scenarios = s.Scenarios.Where(x => x.CustomerId == c.Customer.Id).OrderBy(x => x.SortIndex).Take(count).Select(x => ScenarioJson(s, ctx, x)).ToList() }, Store.Json)));

            app.MapGet("/api/scenarios/customer/{id:long}", (HttpContext ctx, long id) => Run(s, ctx, c =>
            {
                var scenario = s.Scenarios.FirstOrDefault(x => x.Id == id && x.CustomerId == c.Customer.Id);
                return scenario == null ? Results.NotFound() : Results.Json(ScenarioJson(s, ctx, scenario), Store.Json);
            }));

            app.MapPost("/api/scenarios/customer/{id:long}", async (HttpContext ctx, long id) =>
            {
                var body = await Body<ScenarioSendBody>(ctx);
                return Run(s, ctx, c =>
                {
                    var scenario = s.Scenarios.FirstOrDefault(x => x.Id == id && x.CustomerId == c.Customer.Id);
                    if (scenario == null)
                    {
                        return Results.NotFound();
                    }
                    var data = scenario.AlertData ?? new ScenarioAlertData();
                    var alert = s.AddAlert(new AlertRecord
                    {
                        AlertType = scenario.AlertType, CustomerId = c.Customer.Id, UserId = c.User.UserId,
                        Title = string.IsNullOrEmpty(body.AlertTitle) ? data.Title : body.AlertTitle,
                        Message = string.IsNullOrEmpty(body.AlertBody) ? data.Body : body.AlertBody,
                        Reason = data.Reason, Silent = data.Silent, SimulationMode = data.SimulationMode, MissionId = data.MissionId,
                        Target = data.Target ?? new TargetData(), Position = body.Position, Attachments = scenario.Attachments.ToList()
                    }, s.ResolveTarget(c.Customer.Id, data.Target), BaseUrl(ctx));
                    return Results.Json(new { alertId = alert.AlertId }, Store.Json);
                });
            });

            // ---- cloud functions ----
            app.MapGet("/geolocation", (HttpContext ctx) =>
            {
                if (string.IsNullOrEmpty(ctx.Request.Headers["ApiKey"]))
                {
                    return Results.StatusCode(401);
                }
                var g = s.Geolocation;
                return Results.Json(new { country = g.Country, region = g.Region, city = g.City, cityLatLng = g.CityLatLng, userIP = ctx.Connection.RemoteIpAddress?.ToString() }, Store.Json);
            });

            // ---- push callbacks (no auth headers; the body is JSON sent as text/plain) ----
            app.MapPost("/event/jalrenixdelivery", async Task<IResult> (HttpContext ctx) => Ack(s, await Body<AckBody>(ctx), "delivered", true));
            app.MapPost("/event/jalrenixnotarget", async Task<IResult> (HttpContext ctx) => Ack(s, await Body<AckBody>(ctx), "noTarget", true));
            app.MapPost("/event/jalrenixnopos", async Task<IResult> (HttpContext ctx) => Ack(s, await Body<AckBody>(ctx), "noPos", false));
            app.MapPost("/event/jalrenixposition", async Task<IResult> (HttpContext ctx) => Ack(s, await Body<AckBody>(ctx), "delivered", true));
            app.MapPost("/event/JalreNixUpdateLastKnownPosition", async Task<IResult> (HttpContext ctx) => Ack(s, await Body<AckBody>(ctx), "delivered", true));
            app.MapPost("/event/JalreNixUpdateLastKnownPositionFailed", async Task<IResult> (HttpContext ctx) => Ack(s, await Body<AckBody>(ctx), "noPos", false));
            app.MapPost("/event/JalreNixAddTrackingPosition", async (HttpContext ctx) =>
            {
                var body = await Body<TrackResultBody>(ctx);
                lock (s.Gate)
                {
                    var tracking = s.Trackings.FirstOrDefault(t => t.TrackingId == body.TrackingId && t.Active);
                    if (tracking == null || body.Position == null)
                    {
                        return Results.NotFound();
                    }
                    AddTrack(s, tracking, body);
                    return Results.Ok();
                }
            });

            // ---- uploads: the links handed out above point here ----
            app.MapPut("/uploads/{key}", async (HttpContext ctx, string key) =>
            {
                var buffer = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(buffer);
                lock (s.Gate)
                {
                    if (!s.Uploads.TryGetValue(key, out var slot))
                    {
                        return Results.NotFound();
                    }
                    slot.Content = buffer.ToArray();
                    if (slot.ProfilePhoto)
                    {
                        var user = s.User(slot.UserId);
                        if (user != null)
                        {
                            user.ProfilePhoto = UploadUrl(ctx, key);
                        }
                    }
                    return Results.StatusCode(201);
                }
            });

            app.MapGet("/uploads/{key}", (string key) =>
            {
                lock (s.Gate)
                {
                    return s.Uploads.TryGetValue(key, out var slot) && slot.Content != null
                        ? Results.File(slot.Content, "application/octet-stream", key)
                        : Results.NotFound();
                }
            });
        }

        // ---- auth: token, device and customer headers, or 440 ----
        private static IResult Run(Store s, HttpContext ctx, Func<Caller, IResult> handler)
        {
            string token = ctx.Request.Headers["accessToken"];
            string deviceId = ctx.Request.Headers["deviceId"];
            string customerText = ctx.Request.Headers["customerId"];
            lock (s.Gate)
            {
                if (token == null || deviceId == null || customerText == null || !long.TryParse(customerText, out var customerId)
                    || !s.Sessions.TryGetValue(token, out var session) || session.DeviceId != deviceId)
                {
                    return Results.StatusCode(440);
                }
                var user = s.User(session.UserId);
                if (customerId <= 0)
                {
                    customerId = user.CustomerIds.FirstOrDefault();
                }
                if (!user.CustomerIds.Contains(customerId))
                {
                    return Results.StatusCode(403);
                }
                return handler(new Caller { Session = session, User = user, Customer = s.Customer(customerId) });
            }
        }

        // ---- helpers ----
        private static async Task<T> Body<T>(HttpContext ctx) where T : new()
        {
            using var reader = new StreamReader(ctx.Request.Body);
            var text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text))
            {
                return new T();
            }
            try
            {
                return JsonSerializer.Deserialize<T>(text, Store.Json) ?? new T();
            }
            catch (JsonException)
            {
                return new T();
            }
        }

        private static int QueryInt(HttpContext ctx, string name, int fallback) =>
            int.TryParse(ctx.Request.Query[name], out var value) ? value : fallback;

        private static List<long> QueryLongs(HttpContext ctx, string name) =>
            ctx.Request.Query[name].SelectMany(v => (v ?? "").Split(',')).Select(v => long.TryParse(v, out var id) ? id : 0).Where(id => id != 0).ToList();

        private static IEnumerable<T> Page<T>(List<T> items, int page, int size) =>
            size <= 0 ? items : items.Skip(Math.Max(0, page - 1) * size).Take(size);

        private static int PageCount(int count, int size) => size <= 0 ? 1 : Math.Max(1, (count + size - 1) / size);

        private static bool TryTime(string text, out DateTimeOffset value) =>
            DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out value);

        private static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

        private static string UploadUrl(HttpContext ctx, string key) => $"{BaseUrl(ctx)}/uploads/{Uri.EscapeDataString(key)}";

        private static UploadSlot NewUpload(Store s, UserData user, string key, bool profilePhoto)
        {
            var slot = new UploadSlot { Key = key, UserId = user.UserId, ProfilePhoto = profilePhoto };
            s.Uploads[key] = slot;
            return slot;
        }

        private static AlertRecord VisibleAlert(Store s, Caller c, long id) =>
            s.Alerts.FirstOrDefault(a => a.AlertId == id && a.CustomerId == c.Customer.Id
                && (a.UserId == c.User.UserId || c.User.IsAdmin || a.Messages.Any(m => m.UserId == c.User.UserId)));

        private static IResult AlertList(Store s, Caller c, HttpContext ctx, IEnumerable<AlertRecord> alerts)
        {
            var statuses = ctx.Request.Query["Statuses"].SelectMany(v => (v ?? "").Split(',')).Where(v => v != "").ToList();
            var list = alerts.Where(a => ListedTypes.Contains(a.AlertType) && (statuses.Count == 0 || statuses.Contains(a.Status, StringComparer.OrdinalIgnoreCase)))
                .OrderByDescending(a => a.SentTs).ToList();
            int size = QueryInt(ctx, "PageSize", 50);
            return Results.Json(new
            {
                alerts = Page(list, QueryInt(ctx, "Page", 1), size).Select(a => new
                {
                    alertId = a.AlertId, alertType = a.AlertType, title = a.Title, message = a.Message, sentTs = a.SentTs,
                    simulationMode = a.SimulationMode, status = a.Status, canUpdateAndClose = a.UserId == c.User.UserId || c.User.IsAdmin
                }).ToList(),
                pageCount = PageCount(list.Count, size)
            }, Store.Json);
        }

        private static IResult SendAlert(Store s, HttpContext ctx, string type, SendAlertBody body) => Run(s, ctx, c =>
        {
            var target = body.Target ?? new TargetData();
            var alert = s.AddAlert(new AlertRecord
            {
                AlertType = type, CustomerId = c.Customer.Id, UserId = c.User.UserId, Title = body.Title, Message = body.Message,
                Silent = body.Silent, Target = target
            }, s.ResolveTarget(c.Customer.Id, target), BaseUrl(ctx));
            return Results.Json(new { alertId = alert.AlertId }, Store.Json);
        });

        private static void AddTimeline(Store s, AlertRecord alert, UserData user, string type, string message, List<AttachmentData> attachments)
        {
            alert.Timeline.Add(new TimelineData
            {
                TimelineId = s.NextId(), AlertId = alert.AlertId, Created = DateTime.UtcNow, MessageType = type, UserId = user.UserId,
                UserName = user.Name, UserProfilePhoto = user.ProfilePhoto, Message = message, Attachments = attachments ?? new List<AttachmentData>()
            });
        }

        private static void AddTrack(Store s, TrackingData tracking, TrackResultBody body)
        {
            if (!TryTime(body.PositionTS, out var time))
            {
                time = DateTimeOffset.UtcNow;
            }
            tracking.Tracks.Add(new TrackData { Id = s.NextId(), Lat = body.Position.Lat, Lng = body.Position.Lng, Radius = body.Position.Radius, LocTime = time, Updated = DateTime.UtcNow });
        }

        /// <summary>A receipt or position for one push: the message is found by id, else by device, else added.</summary>
        private static IResult Ack(Store s, AckBody body, string status, bool keepPosition)
        {
            lock (s.Gate)
            {
                var alert = s.Alerts.FirstOrDefault(a => a.AlertId == body.AlertId);
                if (alert == null)
                {
                    return Results.NotFound();
                }
                long.TryParse(body.MessageId, out var messageId);
                var message = alert.Messages.FirstOrDefault(m => messageId != 0 && m.MessageId == messageId)
                              ?? alert.Messages.FirstOrDefault(m => m.DeviceId == body.DeviceId);
                if (message == null)
                {
                    var owned = s.Users.SelectMany(u => u.Devices.Select(d => (User: u, Device: d))).FirstOrDefault(x => x.Device.Id == body.DeviceId);
                    if (owned.User == null)
                    {
                        return Results.NotFound();
                    }
                    message = s.NewPushMessage(owned.User, owned.Device, DateTime.UtcNow);
                    alert.Messages.Add(message);
                }
                message.Status = status;
                message.UpdateTs = DateTime.UtcNow;
                if (keepPosition && body.Position != null && (body.Position.Lat != 0 || body.Position.Lng != 0))
                {
                    message.Position = body.Position;
                }
                return Results.Ok();
            }
        }

        private static void FireMissionAlarms(Store s, string callbackUrl)
        {
            // A mission still active after its end raises one missionAlarm to the customer's administrators, and asks
            // the owner's phones for their last position (answered to the alarm).
            foreach (var mission in s.Missions.Where(m => m.Status == "active" && !m.AlarmFired && m.End <= DateTimeOffset.UtcNow).ToList())
            {
                var admins = s.Admins(mission.CustomerId, mission.UserId);
                var alarm = s.AddAlert(new AlertRecord
                {
                    AlertType = "missionAlarm", CustomerId = mission.CustomerId, UserId = mission.UserId, Title = mission.Title,
                    Message = mission.Description, MissionId = mission.Id, Target = new TargetData { Users = admins.Select(u => u.UserId).ToList() }
                }, admins, callbackUrl);
                mission.AlarmFired = true;
                mission.AlarmId = alarm.AlertId;
                mission.AlarmStarted = DateTime.UtcNow;
                var owner = s.User(mission.UserId);
                foreach (var device in owner?.Devices.ToList() ?? new List<DeviceData>())
                {
                    var ask = Store.AlertPush(alarm, owner, owner, "start", mission.Description, s.NextId().ToString(), callbackUrl);
                    ask.AlertType = "missionPosition";
                    s.Push(device, ask);
                }
            }
        }

        private static readonly string[] StatusRank = { "delivered", "confirmed", "noPos", "noTarget", "rejected", "error", "expired", "sent" };

        private static string BestStatus(IEnumerable<string> statuses) =>
            statuses.OrderBy(x => Array.IndexOf(StatusRank, x) < 0 ? StatusRank.Length : Array.IndexOf(StatusRank, x)).First();

        private static object Stats(IEnumerable<string> statuses)
        {
            var list = statuses.ToList();
            Func<string, int> n = st => list.Count(x => x == st);
            return new
            {
                sent = n("sent"), delivered = n("delivered"), confirmed = n("confirmed"), expired = n("expired"),
                noPos = n("noPos"), noTarget = n("noTarget"), rejected = n("rejected"), error = n("error")
            };
        }

        // ---- JSON shapes the app reads ----
        private static object CustomerJson(CustomerData c) => c == null ? null : new { id = c.Id, name = c.Name, plan = c.Plan };

        private static object SimpleUserJson(UserData u) =>
            new { userId = u.UserId, name = u.Name, email = u.Email, mobile = u.Mobile, role = u.Role, profilePhoto = u.ProfilePhoto };

        private static object TeamJson(Store s, TeamData t, int photos) => new
        {
            teamId = t.TeamId, name = t.Name, description = t.Description, userIds = t.UserIds, memberCount = t.UserIds.Count,
            profilePhotos = t.UserIds.Select(s.User).Where(u => u?.ProfilePhoto != null).Select(u => u.ProfilePhoto).Take(photos).ToList()
        };

        private static object TargetJson(TargetData t) => new
        {
            company = t?.Company ?? false, teams = t?.Teams ?? new List<long>(), locations = t?.Locations ?? new List<long>(),
            users = t?.Users ?? new List<long>(), devices = t?.Devices ?? new List<string>(), adHocLocation = t?.AdHocLocation
        };

        private static object AttachmentJson(Store s, HttpContext ctx, AttachmentData a) => new
        {
            name = a.Name, url = a.Url, size = a.Size,
            presignedUrl = a.Url != null && s.Uploads.ContainsKey(a.Url) ? UploadUrl(ctx, a.Url) : a.Url
        };

        private static object MessageJson(MessageData m) => new
        {
            messageId = m.MessageId, userId = m.UserId, userName = m.UserName, profilePhoto = m.ProfilePhoto, deviceId = m.DeviceId,
            deviceName = m.DeviceName, deviceOS = m.DeviceOS, channel = m.Channel, status = m.Status, sentTs = m.SentTs, updateTs = m.UpdateTs, position = m.Position
        };

        private static object MissionJson(MissionData m) => new
        {
            id = m.Id, userId = m.UserId, customerId = m.CustomerId, title = m.Title, description = m.Description, status = m.Status,
            start = m.Start, end = m.End, remind = m.Remind, created = m.Created, updated = m.Updated, finished = m.Finished,
            startedBy = m.StartedBy, finishedBy = m.FinishedBy, alarmId = m.AlarmId, alarmFired = m.AlarmFired, alarmStarted = m.AlarmStarted
        };

        private static object ScenarioJson(Store s, HttpContext ctx, ScenarioData x) => new
        {
            id = x.Id, name = x.Name, description = x.Description, customerId = x.CustomerId, userId = x.UserId, folderId = x.FolderId,
            created = x.Created, sortIndex = x.SortIndex, alertType = x.AlertType, includePosition = x.IncludePosition,
            alertData = new
            {
                title = x.AlertData?.Title, body = x.AlertData?.Body, silent = x.AlertData?.Silent ?? false, reason = x.AlertData?.Reason,
                simulationMode = x.AlertData?.SimulationMode ?? false, missionId = x.AlertData?.MissionId ?? 0, target = TargetJson(x.AlertData?.Target)
            },
            attachments = x.Attachments.Select(a => AttachmentJson(s, ctx, a)).ToList()
        };

        /// <summary>
        /// GetAlert: most callers read AlertInfo at the root, MissionDetailsViewModel reads {alert: AlertInfo};
        /// the root carries AlertInfo, and "alert" carries the Alert fields plus the AlertInfo fields.
        /// </summary>
        private static Dictionary<string, object> AlertInfoJson(Store s, HttpContext ctx, AlertRecord a)
        {
            var author = s.User(a.UserId);
            var statuses = a.Messages.Select(m => m.Status).ToList();
            Func<string, int> n = st => statuses.Count(x => x == st);
            var core = new Dictionary<string, object>
            {
                ["message"] = new { title = a.Title, content = a.Message, sender = author?.Name },
                ["target"] = TargetJson(a.Target),
                ["position"] = a.Position,
                ["silent"] = a.Silent,
                ["simulationMode"] = a.SimulationMode,
                ["missionId"] = a.MissionId,
                ["reason"] = a.Reason,
                ["place"] = a.Place,
                ["channel"] = new { sendChannels = string.Join(",", a.Messages.Select(m => m.Channel).DefaultIfEmpty("push").Distinct()) }
            };
            var info = new Dictionary<string, object>
            {
                ["alertId"] = a.AlertId,
                ["alertType"] = a.AlertType,
                ["status"] = a.Status,
                ["customerId"] = a.CustomerId,
                ["userId"] = a.UserId,
                ["userName"] = author?.Name,
                ["profilePhoto"] = author?.ProfilePhoto,
                ["sentTs"] = a.SentTs,
                ["stats"] = new
                {
                    sent = statuses.Count, delivered = n("delivered") + n("confirmed"), confirmed = n("confirmed"), totalCount = statuses.Count,
                    noPosCount = n("noPos"), expiredCount = n("expired"), rejectedCount = n("rejected"), errorCount = n("error"), noTargetCount = n("noTarget")
                },
                ["attachments"] = a.Attachments.Select(x => AttachmentJson(s, ctx, x)).ToList()
            };
            var inner = new Dictionary<string, object>(core);
            foreach (var pair in info)
            {
                inner[pair.Key] = pair.Value;
            }
            inner["alert"] = core;
            var root = new Dictionary<string, object>(info) { ["alert"] = inner };
            return root;
        }
    }
}
