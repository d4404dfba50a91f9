/*
 * Stands in for the real API client by implementing IApiManager with canned and randomly generated
 * data, so the app can run without a server. Every method builds an HttpResponseMessage, usually
 * 200 OK, puts a model object serialized with JsonConvert into its Content as a StringContent, and
 * returns it in a Task. Callers therefore take the same path as with real responses: check the
 * status code, read the content string, and deserialize it into the expected model. One shared
 * Random instance drives the varying values, and one PhotoUrl is reused as a placeholder image. A
 * few methods await Task.Delay to imitate network latency, and one can randomly return a server
 * error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using Xamarin.Forms.StateSquid;

namespace TelraNia.Services
{
    /// <summary>
    /// Most methods ignore their arguments and return fixed data. The exceptions are a few
    /// page-size and count fields on the request objects, which decide how many generated items
    /// come back. Because of this, tests can ask for longer lists by changing those fields, but
    /// filters and ids have no effect on the content.
    /// </summary>
    public class MockApiManager : IApiManager
    {
        /// <summary>
        /// Every random value in this class comes from this one instance, so the order of calls
        /// changes what each call gets. The setter is public, so a caller can assign a Random built
        /// with a fixed seed to make the generated ids, timestamps, statuses and positions repeat
        /// from run to run.
        /// </summary>
        public Random Rand { get; set; }

        /// <summary>
        /// This is the placeholder image used by generated teams, team members, positioning log
        /// entries, company users, message rows and one comment attachment. It is read each time a
        /// response is built, so changing it affects only responses built after the change.
        /// </summary>
        public string PhotoUrl { get; set; } = "https://picsum.photos/200?random=1"; 
    
        private IUserSession _userSession;

        /// <summary>
        /// The session is stored as given, and Rand starts with the default Random constructor, so
        /// its sequence differs between runs unless it is replaced.
        /// </summary>
        public MockApiManager(IUserSession userSession)
        {
            this._userSession = userSession;
            this.Rand = new Random();
        }

        /// <summary>
        /// This is an already-completed task with a bare 200 and no body. Callers that only check
        /// IsSuccessStatusCode always see success.
        /// </summary>
        public Task<HttpResponseMessage> Ping()
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// Neither the alert id nor the comment is read or stored. A comment posted here will not
        /// show up in GetComments, which returns its own fixed items.
        /// </summary>
        public Task<HttpResponseMessage> AddComment(long alertId, CommentRequest request)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// This reports success without removing anything. The alert lists built by the other
        /// methods are generated fresh on every call and do not depend on this one.
        /// </summary>
        public Task<HttpResponseMessage> DeleteAlert(long id)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// The request is not read. The result is always a single active alert with AlertId 1 and
        /// type alarm, stamped with the current time, in a list that reports one page.
        /// </summary>
        public Task<HttpResponseMessage> GetActiveAlerts(GetAlertsRequest req)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            // PageCount is 1, so a pager driven by this value stops after the first page.
            AlertList response = new AlertList
            {
                Alerts = new List<AlertSummary>(),
                PageCount = 1
            };

            response.Alerts.Add(
                new AlertSummary()
                {
                    AlertId = 1,
                    AlertType = MockAlertType.alarm.ToString(),
                    CanUpdateAndClose = true,
                    Message = "Evacuate building C immediately",
                    SentTs = DateTime.Now,
                    SimulationMode = false,
                    Title = "Gas leak! Evacuate!"
                }
            );

            // StringContent built from a plain string uses UTF-8 and a text/plain media type.
            // Callers read it back with ReadAsStringAsync and deserialize it, so the content type
            // is never checked.
            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The id is ignored. The detail always carries AlertId 183212, the same statistics (26 in
        /// every counter) and a target of users 1 and 2. Only the optional map position varies from
        /// call to call.
        /// </summary>
        public Task<HttpResponseMessage> GetAlert(long id)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            // Next(0, 3) draws 0, 1 or 2 with equal odds. The draw is used only to choose whether
            // the alert gets a position below.
            int posRandom = Rand.Next(0, 3);

            var response = new AlertDetailsResult
            {
                Alert = new AlertInfo
                {
                    AlertId = 183212,
                    AlertType =MockAlertType.alert.ToString(),
                    CustomerId = 1,
                    SentTs = DateTime.Now.AddHours(-5),
                    Status = "active",
                    UserId = 1,
                    UserName = "Amber Rose",
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/women/67.jpg?test=67",
                    Stats = new Statistics
                    {
                        Confirmed = 26,
                        Delivered = 26,
                        Sent = 26,
                        TotalCount = 26
                    },
                    Alert = new Alert
                    {
                        Channel = new Channel
                        {
                            SendChannels = "push"
                        },
                        Message = new Message
                        {
                            Content = "Some of you may hav reveived an email posing as National Bank. This is a phishing attempt, and the email shold be deleted. If you have any questions, feel free to comment.",
                            Title = "Phishing alert",
                            Sender = "Amber Rose"
                        },
                        Target = new AlertTarget
                        {
                            Users = new List<long>
                            {
                                1, 2
                            }
                        }
                    }
                }
            };
            // A position is attached only when the draw is 2, so about one call in three has one.
            // For the other two out of three, Position stays unset on the nested Alert and is
            // serialized in its default form. Screens that draw a map must handle both shapes.
            if (posRandom == 2)
            {
                // NextDouble returns a value in [0, 1), so Lng falls in [5.320, 6.320) and Lat in
                // [60.300, 61.300) with a fixed radius of 100. For example, draws of 0.25 and 0.5
                // give Lng 5.57 and Lat 60.8.
                response.Alert.Alert.Position = new Position()
                {
                    Lng = 5.320 + Rand.NextDouble(),
                    Lat = 60.300 + Rand.NextDouble(),
                    Radius = 100
                };
            }

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The timeline is eight fixed delivery rows for users 1 to 6, followed by
        /// request.Paging.RowCount generated rows. With RowCount 3, the list has 11 entries, and
        /// the generated ones carry UserIds 7, 8 and 9. request.Paging must be non-null, because
        /// RowCount and PageIdx are read from it.
        /// </summary>
        public Task<HttpResponseMessage> GetAlertMessages(GetTimelineRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            // PageCount stays 1 whatever page is asked for. Paging still varies the output,
            // because the generated user names embed PageIdx.
            var response = new AlertMessagesResponse
            {
                PageCount = 1,
                Messages = new List<AlertMessageDetails>
                {
                }
            };

            // The fixed rows all share one position and use the ios and android values of MockOS
            // and the sent and delivered values of MockDeliveryStatus. Only MessageId and the
            // timestamps are random. MessageId comes from Next(100, 999), so it lies in 100 to 998
            // and can repeat within one response.
            response.Messages.Add(
                new AlertMessageDetails
                {
                    Channel = "push",
                    DeviceId = "fsdfwevs",
                    DeviceName = "Janes iPhone X",
                    DeviceOS = MockOS.ios.ToString(),
                    MessageId = Rand.Next(100,999),
                    Status = MockDeliveryStatus.sent.ToString(),
                    SentTs = DateTime.Now.AddSeconds(Rand.Next(-30,-1)),
                    UserId = 1,
                    UserName = "Jane Moss",
                    UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                    Position = new Position {
                        Lat = 5.320,
                        Lng = 60.230,
                        Radius = 100
                    },
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/women/68.jpg?test=68"
                }
            );
            response.Messages.Add(
                new AlertMessageDetails
                {
                    Channel = "sms",
                    DeviceId = "fsdfklhhjwevs",
                    DeviceName = "55-555555",
                    DeviceOS = MockOS.android.ToString(),
                    MessageId = Rand.Next(100, 999),
                    Status = MockDeliveryStatus.sent.ToString(),
                    SentTs = DateTime.Now.AddSeconds(Rand.Next(-30, -1)),
                    UserId = 1,
                    UserName = "Jane Moss",
                    UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                    Position = new Position
                    {
                        Lat = 5.320,
                        Lng = 60.230,
                        Radius = 100
                    },
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/women/68.jpg?test=68"
                }
            );
            response.Messages.Add(
                new AlertMessageDetails
                {
                    Channel = "push",
                    DeviceId = "fsdfklhhjwevs",
                    DeviceName = "Samsung S10",
                    DeviceOS = MockOS.android.ToString(),
                    MessageId = Rand.Next(100, 999),
                    Status = MockDeliveryStatus.sent.ToString(),
                    SentTs = DateTime.Now.AddSeconds(Rand.Next(-30, -1)),
                    UserId = 1,
                    UserName = "Jane Moss",
                    UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                    Position = new Position
                    {
                        Lat = 5.320,
                        Lng = 60.230,
                        Radius = 100
                    },
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/women/68.jpg?test=68"
                }
            );
            response.Messages.Add(
                new AlertMessageDetails
                {
                    Channel = "push",
                    DeviceId = "fsdfklhhjwevs",
                    DeviceName = "iphone 11",
                    DeviceOS = MockOS.ios.ToString(),
                    MessageId = Rand.Next(100, 999),
                    Status = MockDeliveryStatus.delivered.ToString(),
                    SentTs = DateTime.Now.AddSeconds(Rand.Next(-30, -1)),
                    UserId = 2,
                    UserName = "Jesse Madden",
                    UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                    Position = new Position
                    {
                        Lat = 5.320,
                        Lng = 60.230,
                        Radius = 100
                    },
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/men/68.jpg?test=68"
                }
            );
            response.Messages.Add(
                new AlertMessageDetails
                {
                    Channel = "push",
                    DeviceId = "fsdfklhhjwevs",
                    DeviceName = "iphone 11",
                    DeviceOS = MockOS.ios.ToString(),
                    MessageId = Rand.Next(100, 999),
                    Status = MockDeliveryStatus.delivered.ToString(),
                    SentTs = DateTime.Now.AddSeconds(Rand.Next(-30, -1)),
                    UserId = 3,
                    UserName = "Alexandre Whitehead",
                    UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                    Position = new Position
                    {
                        Lat = 5.320,
                        Lng = 60.230,
                        Radius = 100
                    },
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/men/67.jpg?test=67"
                }
            );
            response.Messages.Add(
                new AlertMessageDetails
                {
                    Channel = "push",
                    DeviceId = "fsdfklhhjwevs",
                    DeviceName = "iphone 11",
                    DeviceOS = MockOS.ios.ToString(),
                    MessageId = Rand.Next(100, 999),
                    Status = MockDeliveryStatus.delivered.ToString(),
                    SentTs = DateTime.Now.AddSeconds(Rand.Next(-30, -1)),
                    UserId = 4,
                    UserName = "Shahid Crosby",
                    UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                    Position = new Position
                    {
                        Lat = 5.320,
                        Lng = 60.230,
                        Radius = 100
                    },
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/men/66.jpg?test=66"
                }
            );
            response.Messages.Add(
                new AlertMessageDetails
                {
                    Channel = "push",
                    DeviceId = "fsdfklhhjwevs",
                    DeviceName = "iphone 11",
                    DeviceOS = MockOS.ios.ToString(),
                    MessageId = Rand.Next(100, 999),
                    Status = MockDeliveryStatus.sent.ToString(),
                    SentTs = DateTime.Now.AddSeconds(Rand.Next(-30, -1)),
                    UserId = 5,
                    UserName = "Ethel Hal",
                    UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                    Position = new Position
                    {
                        Lat = 5.320,
                        Lng = 60.230,
                        Radius = 100
                    },
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/women/66.jpg?test=66"
                }
            );
            response.Messages.Add(
                new AlertMessageDetails
                {
                    Channel = "push",
                    DeviceId = "fsdfklhhjwevs",
                    DeviceName = "iphone 11",
                    DeviceOS = MockOS.ios.ToString(),
                    MessageId = Rand.Next(100, 999),
                    Status = MockDeliveryStatus.delivered.ToString(),
                    SentTs = DateTime.Now.AddSeconds(Rand.Next(-30, -1)),
                    UserId = 6,
                    UserName = "Aleena Trejo",
                    UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                    Position = new Position
                    {
                        Lat = 5.320,
                        Lng = 60.230,
                        Radius = 100
                    },
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/women/65.jpg?test=65"
                }
            );


            // If RowCount is zero or negative, the loop body never runs and only the eight fixed
            // rows are returned.
            for (int i = 0; i < request.Paging.RowCount; i++)
            {
                // Next(0, 2) yields only 0 or 1, so only the enum members with those underlying
                // values can appear for the status and the OS of the generated rows.
                MockDeliveryStatus status = (MockDeliveryStatus)Rand.Next(0, 2);
                MockOS os = (MockOS)Rand.Next(0, 2);

                // The device id and name are built from the loop index, so they are unique within
                // one response. SentTs and UpdateTs are drawn separately, each 1 to 2999 minutes
                // back, so UpdateTs can come before SentTs.
                response.Messages.Add(
                    new AlertMessageDetails
                    {
                        Channel = "push",
                        DeviceId = String.Format("DeviceId{0}", i),
                        DeviceName = String.Format("MockDevice{0}",i),
                        DeviceOS=os.ToString(),
                        MessageId = Rand.Next(100,999),
                        Status = status.ToString(),
                        SentTs = DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                        UserId = i + 7,
                        UserName = String.Format("{0} Mock {1}",request.Paging.PageIdx,i),
                        UpdateTs = DateTime.Now.AddMinutes(Rand.Next(-3000,-1)),
                        Position = new Position
                        {
                            Lat = 5.320,
                            Lng = 60.230,
                            Radius = 100
                        },
                        ProfilePhoto = this.PhotoUrl
                    }
                );
            }

            result.Content = new StringContent(JsonConvert.SerializeObject(response));
            return Task.FromResult(result);
        }

        /// <summary>
        /// The result is 15 teams with TeamIds 0 to 14. Each team gets a random set of member ids
        /// and request.ProfilePhotosCount copies of PhotoUrl. request must be non-null.
        /// </summary>
        public Task<HttpResponseMessage> GetAllCompanyTeams(TeamsRequest request)
        {
            var result = new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK
            };


            var response = new TeamsResult
            {
                Teams = new List<Team>()
            };

            // The team count is fixed at 15 and does not depend on the request.
            for (int i = 0; i < 15; i++)
            {
                var team = new Team()
                {
                    TeamId = i,
                    Name = $"Awesome mockteam {i}",
                    Description = $"Mock description",
                    UserIds = new List<int>()
                };
                // Rand.Next(1, 20) is called again in the loop test on every pass, so the loop
                // ends at the first pass where the new draw is no greater than k. The first draw
                // is at least 1, so every team gets at least one id, and at most 19 are possible.
                for (int k = 0; k < Rand.Next(1,20); k++)
                {
                    // Ids are drawn from 1 to 9, so duplicates are common, and the list is not
                    // deduplicated.
                    team.UserIds.Add(Rand.Next(1, 10));
                }

                // A fresh collection is created for each team. When ProfilePhotosCount is zero or
                // negative, it stays empty.
                team.ProfilePhotos = new System.Collections.ObjectModel.ObservableCollection<string>();

                for (int k = 0; k < request.ProfilePhotosCount; k++)
                {
                    team.ProfilePhotos.Add(this.PhotoUrl);
                }

                // MemberCount is the length of UserIds, duplicates included. For example, ids 3, 3
                // and 7 give a count of 3.
                team.MemberCount = team.UserIds.Count;

                response.Teams.Add(team);
            }

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The request supplies only PageSize. The result has that many alerts, with AlertIds 1 to
        /// PageSize and the current time, and always reports one page. req must be non-null.
        /// </summary>
        public Task<HttpResponseMessage> GetClosedAlerts(GetAlertsRequest req)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            AlertList response = new AlertList
            {
                Alerts = new List<AlertSummary>(),
                PageCount = 1
            };

          

            // A PageSize of zero or less gives an empty Alerts list, still marked as a single
            // page.
            for (int i = 0; i < req.PageSize; i++)
            {
                // Next(0, 3) picks one of the MockAlertType members with underlying values 0, 1 or
                // 2.
                var alertType = (MockAlertType)Rand.Next(0, 3);

                response.Alerts.Add(
                    new AlertSummary()
                    {
                        AlertId = i + 1,
                        AlertType = alertType.ToString(),
                        CanUpdateAndClose = true,
                        Message = $"Mock test message {i}",
                        SentTs = DateTime.Now,
                        SimulationMode = false,
                        Title = $"Mock title {i}"
                    }
                );
            }

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The argument is ignored. The counts are the same fixed values that
        /// GetUserPositioningStats returns: 0 sent, 19 delivered and 1 without position.
        /// </summary>
        public Task<HttpResponseMessage> GetDevicePositioningStats(long request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new PositioningStats { 
                Sent = 0,
                Delivered = 19,
                NoPos = 1
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The method waits two seconds before answering so that loading states can be seen. The
        /// profile is fixed: two customers, two Sos contacts, one device, one team and an empty
        /// PendingInvites list.
        /// </summary>
        public async Task<HttpResponseMessage> GetMe()
        {
            await Task.Delay(2000);
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            // ActiveTrackingId is set to -1 here. Code that treats a non-negative id as an active
            // tracking session sees none for this profile.
            var response = new UserProfileResult
            {
                Customers = new List<Customer>
                {
                    new Customer {
                        Id = 1,
                        Name = "BelroLor",
                        Plan = "Enterprise"
                    },
                    new Customer {
                        Id = 2,
                        Name = "ACME",
                        Plan = "Entreprise"
                    }
                },
                Profile = new UserProfile
                {
                    Email = "jane@belrolor.example",
                    Mobile = "+4790000000",
                    Name = "Jane Moss",
                    Role = "admin",
                    UserId = 6,
                    Sos = new SosList
                    {
                        Contacts = new List<SosContact>
                        {
                            new SosContact
                            {
                                Name = "Test",
                                Msisdn = "434234234"
                            },
                            new SosContact
                            {
                                Name = "Test3",
                                Msisdn = "464242423"
                            }
                        }
                    },
                    ActiveTrackingId = -1,
                    ProfilePhoto = "https://randomuser.me/api/portraits/med/women/68.jpg?test=68"
                },
                Devices = new List<Device>()
                {
                    new Device
                    {
                        Id = "23123123",
                        Created = DateTime.Now,
                        Name = "MockDevice",
                        Os = "MockOs",
                        PushToken = "e213312321"
                    },
                },
                Teams = new List<Team>()
                {
                    new Team
                    {
                        TeamId = 1,
                        Name = "MockTeam",
                        Description = "A mock team for mocking",
                        MemberCount = 8
                    }
                },
                PendingInvites = new List<PendingInvite>()
            };

            // The method is async, so the response is returned after the delay rather than wrapped
            // with Task.FromResult.
            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return result;
        }

        /// <summary>
        /// This returns 501 Not Implemented and sets no content, so callers must check the status
        /// before reading a body.
        /// </summary>
        public Task<HttpResponseMessage> GetSubscribersByTarget(GetSubscribersByTargetRequest request)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.NotImplemented
            });
        }

        /// <summary>
        /// This builds the same kind of teams as GetAllCompanyTeams, but only two, with TeamIds 1
        /// and 2. Their names use the loop index and so read 0 and 1. request must be non-null
        /// because ProfilePhotosCount is read.
        /// </summary>
        public Task<HttpResponseMessage> GetMyTeams(TeamsRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new TeamsResult()
            {
                Teams = new List<Team>()
            };

            for(int i = 0; i < 2; i++)
            {
                var team = new Team()
                {
                    TeamId = i + 1,
                    Name = $"Awesome mockteam {i}",
                    Description = $"Mock description",
                    UserIds = new List<int>()
                };
                // As in GetAllCompanyTeams, the bound is drawn again on every pass. Each team gets
                // at least one member id from 1 to 9, possibly repeated.
                for (int k = 0; k < Rand.Next(1, 20); k++)
                {
                    team.UserIds.Add(Rand.Next(1, 10));
                }

                team.ProfilePhotos = new System.Collections.ObjectModel.ObservableCollection<string>();

                for (int k = 0; k < request.ProfilePhotosCount; k++)
                {
                    team.ProfilePhotos.Add(this.PhotoUrl);
                }

                // The count includes repeated ids, so it can be larger than the number of distinct
                // members.
                team.MemberCount = team.UserIds.Count;

                response.Teams.Add(team);
            }


            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// Both arguments are ignored. The result is always 20 delivered push devices with UserIds
        /// 0 to 19.
        /// </summary>
        public Task<HttpResponseMessage> GetPositioningDevices(long positioningId, GetPositioningDeviceRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new PositioningDeviceResult()
            {
                Devices = new List<PositioningDevice>()
            };

            for (int i = 0; i < 20; i++)
            {
                // Next(0, 2) limits the OS to the MockOS members with values 0 and 1.
                var os = (MockOS)Rand.Next(0, 2);

                // MessageId comes from Next(1000, 100000), which is 1000 to 99999. Positions fall
                // in Lng [5.0, 6.0) and Lat [60.0, 61.0), so each call scatters the devices to new
                // places.
                response.Devices.Add(
                    new PositioningDevice
                    {
                        Channel = "push",
                        DeviceId = $"MockDevice{i}",
                        DeviceName = $"iPhone X{i}",
                        DeviceOs = os.ToString(),
                        MessageId = Rand.Next(1000, 100000),
                        SentTs = DateTime.Now,
                        Status = "delivered",
                        UserId = i,
                        UserName = "Frank Dyson",
                        Position = new Position
                        {
                            Lng = 5.0+Rand.NextDouble(),
                            Lat = 60.0 + Rand.NextDouble(),
                            Radius = 100
                        }
                    }
                );
            }

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The requested id is echoed back as TeamId. Everything else is generated: ten members
        /// with UserIds 0 to 9, each using PhotoUrl as the photo.
        /// </summary>
        public Task<HttpResponseMessage> GetTeam(long id)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new TeamResult
            {
                Team = new SingleTeam
                {
                    TeamId = id,
                    Name = "Awesome mockteam",
                    Description = "Mock description",
                    Members = new List<TeamMember>()
                }
            };

            for (int i = 0; i < 10; i++)
            {
                // The mobile number is a fixed prefix followed by Next(92000000, 99000000), which
                // is always eight digits from 92000000 to 98999999.
                response.Team.Members.Add(
                    new TeamMember
                    {
                        Email = $"mock{i}@mock.com",
                        Mobile = "+47"+Rand.Next(92000000, 99000000).ToString(),
                        Name = $"First{i} Last",
                        UserId = i,
                        ProfilePhoto = this.PhotoUrl
                    }
                );
            }

            // MemberCount is written as a string here, so with the current loop it always holds
            // "10".
            response.Team.MemberCount = response.Team.Members.Count.ToString();

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// Neither argument is read. There are always two comments of type comment with TimelineIds
        /// 1 and 2, and only the second has an attachment, whose PresignedUrl is PhotoUrl.
        /// </summary>
        public Task<HttpResponseMessage> GetComments(long alertId, PagedRequest paging)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            // Created goes back 1 to 29 minutes and UserId is drawn from 1 to 3 per item. The two
            // items are therefore not guaranteed to be in time order.
            var response = new TimelineResult
            {
                PageCount = 1,
                TimelineItems = new List<TimelineItem>()
                {
                    new TimelineItem
                    {
                        AlertId = 1,
                        Created = DateTime.Now.AddMinutes(Rand.Next(-30, -1)),
                        MessageType = MockMessageType.comment.ToString(),
                        UserId = Rand.Next(1, 4),
                        Message = "I received the email and have deleted it now.",
                        TimelineId = 1,
                        UserName = "Frank Dyson",
                        Attachments = new List<AttachmentDto>(),
                        UserProfilePhoto = "https://randomuser.me/api/portraits/med/men/63.jpg?test=63"
                    },
                    new TimelineItem
                    {
                        AlertId = 2,
                        Created = DateTime.Now.AddMinutes(Rand.Next(-30, -1)),
                        MessageType = MockMessageType.comment.ToString(),
                        UserId = Rand.Next(1, 4),
                        Message = "Thanks for the heads up!",
                        TimelineId = 2,
                        UserName = "Jane Moss",
                        Attachments = new List<AttachmentDto>() {
                            new AttachmentDto
                                {
                                    PresignedUrl = this.PhotoUrl
                                }
                            },
                        UserProfilePhoto = "https://randomuser.me/api/portraits/med/women/68.jpg?test=68"
                    }
                }
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// This returns the same fixed counts as GetDevicePositioningStats whatever the positioning
        /// id is.
        /// </summary>
        public Task<HttpResponseMessage> GetUserPositioningStats(long positioningId)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new PositioningStats
            {
                Sent = 0,
                Delivered = 19,
                NoPos = 1
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// No call is placed. The empty 200 only lets the caller's success path run.
        /// </summary>
        public Task<HttpResponseMessage> MakeTeamCall(CallConferenceRequest request)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// The device data is not read. Every registration gets the same fixed AccessToken, so all
        /// mock sessions share one token value.
        /// </summary>
        public Task<HttpResponseMessage> RegisterDevice(RegisterDeviceRequest device)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new RegisterDeviceResponse()
            {
                AccessToken = "mockToken"
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));
            return Task.FromResult(result);
        }

        /// <summary>
        /// This returns a 200 with no body, so the next step, VerifyCode, can be reached without
        /// any real code being sent.
        /// </summary>
        public Task<HttpResponseMessage> RequestCode(RequestCodeRequest request)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// Like SendAlert, SendAlertUpdate, SendPositioning, SendSos and AddMission, this returns
        /// AlertId 1800 regardless of input. Any screen that opens the new alert by this id asks
        /// GetAlert for 1800, which GetAlert ignores anyway.
        /// </summary>
        public Task<HttpResponseMessage> SendAlarm(SendAlertRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new SendAlertResponse()
            {
                AlertId = 1800
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The request is ignored, and the response is identical to the one SendAlarm builds.
        /// </summary>
        public Task<HttpResponseMessage> SendAlert(SendAlertRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new SendAlertResponse()
            {
                AlertId = 1800
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// Neither the alert id nor the update is read. The response repeats the fixed AlertId 1800
        /// instead of echoing alertId.
        /// </summary>
        public Task<HttpResponseMessage> SendAlertUpdate(long alertId, AlertUpdateRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new SendAlertResponse()
            {
                AlertId = 1800
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// A positioning request gets the same SendAlertResponse shape and AlertId 1800 as the
        /// alert endpoints.
        /// </summary>
        public Task<HttpResponseMessage> SendPositioning(SendPositioningRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new SendAlertResponse()
            {
                AlertId = 1800
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The Sos request is ignored. The fixed AlertId 1800 is returned, as for the other send
        /// endpoints.
        /// </summary>
        public Task<HttpResponseMessage> SendSos(SosRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new SendAlertResponse()
            {
                AlertId = 1800
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The token is discarded. The empty 200 lets callers treat the update as done.
        /// </summary>
        public Task<HttpResponseMessage> UpdateDeviceToken(UpdateDeviceTokenRequest request)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// The new list is not kept, so GetMe keeps returning its own fixed two Sos contacts after
        /// this call.
        /// </summary>
        public Task<HttpResponseMessage> UpdateSosList(UpdateSosListRequest request)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            });
        }

        /// <summary>
        /// Any pin code succeeds. The response always reports an active account, a fixed
        /// AccessToken and two customers.
        /// </summary>
        public Task<HttpResponseMessage> VerifyCode(VerifyPinCodeBody request)
        {
            var response = new VerifyCodeResponse()
            {
                AccountStatus = "active",
                UserName = "Jane Moss",
                UserEmail = "jane@belrolor.example",
                Customers = new List<Customer>(),
                AccessToken = "MockToken"
            };

            // The plans given to the two customers here differ from the ones GetMe returns for the
            // same customer ids.
            response.Customers.Add(
                new Customer { Id = 1, Name = "BelroLor", Plan = "Professional" }
            );
            response.Customers.Add(
                new Customer { Id = 2, Name = "ACME", Plan = "Enterprise" }
            );

            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// This is a fixed member count of 12, independent of any customer state.
        /// </summary>
        public Task<HttpResponseMessage> GetCustomerMemberCount()
        {
            var response = new CountResult
            {
                MemberCount =  12
            };

            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The team list in the request is ignored, so the unique member count is always 24.
        /// </summary>
        public Task<HttpResponseMessage> GetUniqueMemberCount(TeamListRequest request)
        {
            var response = new CountResult
            {
                MemberCount = 24
            };

            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// paging is not read. The result is always 15 completed, non-simulation positioning
        /// entries reporting one page.
        /// </summary>
        public Task<HttpResponseMessage> GetUserPositionings(PagedRequest paging)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };


            var response = new PositioningsLogResponse
            {
                PageCount = 1,
                Positionings = new List<PositioningLog>()
            };


            for(int i = 0; i < 15; i++)
            {
                // AlertId comes from Next(0, 5000) and UserId from Next(1, 10), so both can repeat
                // across entries. SentTs lies 1 to 2999 minutes back, in random order.
                response.Positionings.Add(new PositioningLog
                    {
                        AlertId = Rand.Next(0,5000),
                        Reason = $"Reason som er ganske lang, men ikke helt usakelig lang, men mer enn lang nok{i}",
                        SimulationMode = false,
                        Status = "completed",
                        SentTs =  DateTime.Now.AddMinutes(Rand.Next(-3000, -1)),
                        UserId = Rand.Next(1,10),
                        UserName = $"Mock Med LangtEtternavn{i}",
                        ProfilePhoto = this.PhotoUrl
                    }
                );
            }

            result.Content = new StringContent(JsonConvert.SerializeObject(response));
            return Task.FromResult(result);
        }

        /// <summary>
        /// Builds two feature lists: six entries for the main menu and two for the team menu.
        /// </summary>
        public Task<HttpResponseMessage> GetCustomerAppFeatures()
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new CustomerFeaturesResult
            {
                AppMenu = new List<AppFeature>(),
                AppTeamMenu = new List<AppFeature>()
            };

            // Entries are added in list order, not in SortIndex order; the main menu's SortIndex
            // values come out as 3, 2, 1, 4, 5, 6. Consumers that want display order must sort by
            // SortIndex themselves.
            response.AppMenu.Add(new AppFeature { FeatureName = "alert", SortIndex = 3 });
            response.AppMenu.Add(new AppFeature { FeatureName = "alarm", SortIndex = 2 });
            response.AppMenu.Add(new AppFeature { FeatureName = "sos", SortIndex = 1 });
            response.AppMenu.Add(new AppFeature { FeatureName = "callConf", SortIndex = 4 });
            response.AppMenu.Add(new AppFeature { FeatureName = "mission", SortIndex = 5 });
            response.AppMenu.Add(new AppFeature { FeatureName = "trackMe", SortIndex = 6 });

            // The team menu has only two entries, and their SortIndex values are already in
            // insertion order.
            response.AppTeamMenu.Add(new AppFeature { FeatureName = "alert", SortIndex = 1 });
            response.AppTeamMenu.Add(new AppFeature { FeatureName = "position", SortIndex = 2 });

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// This returns 501 with no content, as the other unimplemented endpoints do.
        /// </summary>
        public Task<HttpResponseMessage> GetCustomerWebFeatures()
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.NotImplemented
            });
        }

        /// <summary>
        /// A plain dictionary serializes to a flat JSON object, so the body has exactly one key,
        /// alertSound, with the value user.
        /// </summary>
        public Task<HttpResponseMessage> GetCustomerSettings()
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new Dictionary<string, string>
            {
                { "alertSound", "user" }
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The id is not read. The 200 does not change what GetMe lists as the user's devices.
        /// </summary>
        public Task<HttpResponseMessage> DeleteDevice(string id)
        {
            return Task.FromResult(
                new HttpResponseMessage { StatusCode = HttpStatusCode.OK }
            );
        }

        /// <summary>
        /// Missions is an empty list, not null, so callers get a successful response with zero
        /// missions.
        /// </summary>
        public Task<HttpResponseMessage> GetMyActiveMissions()
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            // Models.Mission is written with its namespace in full.
            var response = new ActiveMissionsResponse
            {
                Missions = new List<Models.Mission>()
            };
            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// Adding a mission returns the same SendAlertResponse and AlertId 1800 as the alert
        /// endpoints. The new mission does not show up in GetMyActiveMissions.
        /// </summary>
        public Task<HttpResponseMessage> AddMission(AddMissionRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new SendAlertResponse()
            {
                AlertId = 1800
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// This returns a 200 with no content, whatever the mission id.
        /// </summary>
        public Task<HttpResponseMessage> FinishMission(long id)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            return Task.FromResult(result);
        }

        /// <summary>
        /// Neither argument is read, and the 200 carries no body.
        /// </summary>
        public Task<HttpResponseMessage> UpdateMission(long id, AddMissionRequest request)
        {
            return Task.FromResult(new HttpResponseMessage() { StatusCode = HttpStatusCode.OK });
        }

        /// <summary>
        /// The method waits one second and ignores the requested ids. It always returns the same
        /// two users, and both entries carry UserId 1.
        /// </summary>
        public async Task<HttpResponseMessage> GetUsersById(GetUsersRequest request)
        {
            await Task.Delay(1000);
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new GetSimplifiedUsersResponse
            {
                Users = new List<SimpleUser>
                {
                    new SimpleUser { UserId = 1, Name = "Johnny Banks", Role = "admin", ProfilePhoto = "https://randomuser.me/api/portraits/med/men/63.jpg?test=63", Mobile = "555-123-123"},
                    new SimpleUser { UserId = 1, Name = "Frank Wright", Role = "admin", ProfilePhoto = "https://randomuser.me/api/portraits/med/men/62.jpg?test=62", Mobile = "555-123-123"},
                }
            };


            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return result;
        }

        /// <summary>
        /// This always reports SubscribersSet as true with two fixed subscribers, Ids 2 and 131.
        /// </summary>
        public Task<HttpResponseMessage> GetMissionAlarmSubscribers()
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new MissionAlarmSubscribersResponse
            {
                Subscribers = new List<MissionAlarmSubscriber>
                {
                    new MissionAlarmSubscriber { Id = 2, Name = "Tor Hansen", ProfilePhoto = "https://randomuser.me/api/portraits/med/men/63.jpg?test=63"},
                    new MissionAlarmSubscriber { Id = 131, Name = "Nils Dahl", ProfilePhoto = "https://randomuser.me/api/portraits/med/men/62.jpg?test=62"},
                },
                SubscribersSet = true
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));
            return Task.FromResult(result);
        }

        /// <summary>
        /// The request is ignored. TrackingId is 1800, TrackingAlertId is 2 and SubscriberAlertId
        /// is 3.
        /// </summary>
        public Task<HttpResponseMessage> StartTrackingMe(TrackMeRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new StartTrackingMeResponse()
            {
                TrackingId = 1800,
                TrackingAlertId = 2,
                SubscriberAlertId = 3,
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// Stopping always succeeds with an empty 200 and does not affect what GetTracking returns.
        /// </summary>
        public Task<HttpResponseMessage> StopTrackingMe(TraceRequest request)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            return Task.FromResult(result);
        }

        /// <summary>
        /// The id is ignored. The trace is ten points stamped relative to the current time, from 20
        /// minutes ago to 11 minutes ago, one minute apart by Updated.
        /// </summary>
        public Task<HttpResponseMessage> GetTracking(long id)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var tracks = new List<Track>();

            // startTs is shared by the first three points, so they have the same coordinates and
            // LocTime while Updated moves forward by one minute each.
            var startTs = DateTime.Now.AddMinutes(-20);
            tracks.Add(new Track { Lng = 5.323801034934698, Lat = 60.38939842416788, Radius = 100, LocTime = startTs, Updated= DateTime.Now.AddMinutes(-20), Id = 1 });
            tracks.Add(new Track { Lng = 5.323801034934698, Lat = 60.38939842416788, Radius = 100, LocTime = startTs, Updated = DateTime.Now.AddMinutes(-19), Id=2 });
            tracks.Add(new Track { Lng = 5.323801034934698, Lat = 60.38939842416788, Radius = 100, LocTime = startTs, Updated = DateTime.Now.AddMinutes(-18), Id = 3 });
            // From here on, each new location gets its own LocTime equal to its Updated time.
            tracks.Add(new Track { Lng = 5.321698802803578, Lat = 60.389938244167865, Radius = 100, LocTime = DateTime.Now.AddMinutes(-17), Updated = DateTime.Now.AddMinutes(-17), Id = 4 });
            tracks.Add(new Track { Lng = 5.319473614167574, Lat = 60.39055118661446, Radius = 100, LocTime = DateTime.Now.AddMinutes(-16), Updated = DateTime.Now.AddMinutes(-16), Id = 5 });
            // startTs is reset before points 6 to 9, which again share one location and one
            // LocTime while only Updated advances from 15 down to 12 minutes back.
            startTs = DateTime.Now.AddMinutes(-15);
            tracks.Add(new Track { Lng = 5.320428572202489, Lat = 60.39176200759558, Radius = 100, LocTime = startTs, Updated = DateTime.Now.AddMinutes(-15), Id = 6 });
            tracks.Add(new Track { Lng = 5.320428572202489, Lat = 60.39176200759558, Radius = 100, LocTime = startTs, Updated = DateTime.Now.AddMinutes(-14), Id = 7 });
            tracks.Add(new Track { Lng = 5.320428572202489, Lat = 60.39176200759558, Radius = 100, LocTime = startTs, Updated = DateTime.Now.AddMinutes(-13), Id = 8 });
            tracks.Add(new Track { Lng = 5.320428572202489, Lat = 60.39176200759558, Radius = 100, LocTime = startTs, Updated = DateTime.Now.AddMinutes(-12), Id = 9 });
            tracks.Add(new Track { Lng = 5.321240416016893, Lat = 60.39242659679283, Radius = 100, LocTime = DateTime.Now.AddMinutes(-11), Updated = DateTime.Now.AddMinutes(-11), Id = 10 });


            // The trace always reports AlertId 1800 and fixed device fields, whatever tracking id
            // was asked for.
            var response = new TraceResponse
            {
                AlertId = 1800,
                DeviceId = "deviceId",
                DeviceName = "MockDevice",
                Tracks = tracks
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// A single subscription is returned, created three hours before the call, for tracked user
        /// 6.
        /// </summary>
        public Task<HttpResponseMessage> GetMyTrackingSubscriptions()
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK,
            };

            var response = new TrackingSubscriptionsResponse
            {
                Subscriptions = new List<TrackingSubscription>()
                {
                    new TrackingSubscription
                    {
                        Created =  DateTime.Now.AddHours(-3),
                        ProfilePhoto = "https://randomuser.me/api/portraits/med/men/63.jpg?test=63",
                        TrackedUserId = 6,
                        TrackedUserName = "Frank Dyson"
                    }
                }
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// The body is a bare JSON array of scenarios, not an object that wraps a list. Callers
        /// must deserialize it straight into a list.
        /// </summary>
        public Task<HttpResponseMessage> GetScenariosForCustomer()
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var scenarios = new List<Scenario>();

            // The one scenario is an Alert-type scenario aimed at team 33, created seven days
            // before the call, with Id 1, FolderId 0, MissionId 0 and UserId -1.
            var scenario = new Scenario
            {
                AlertType = AlertType.Alert,
                 AlertData = new AlertData
                 {
                     Body = "Test message from scanario",
                      MissionId = 0,
                       SimulationMode = false,
                        Silent = false,
                         Target = new AlertTarget
                         {
                              Teams = new List<long>{ 33 }
                         },
                          Title = "Title from scenario"
                 },
                  Created = DateTimeOffset.Now.AddDays(-7),
                   CustomerId = 1,
                    Description = "Test av scenario",
                     FolderId = 0,
                      Id = 1,
                       Name = "Scenario 1",
                        UserId = -1
            };

            scenarios.Add(scenario);

            // The serialized object is the list itself, so the JSON starts with '['.
            result.Content = new StringContent(JsonConvert.SerializeObject(scenarios));
            return Task.FromResult(result);
        }

        /// <summary>
        /// The count argument is not read, and the response is 501 with no content.
        /// </summary>
        public Task<HttpResponseMessage> GetScenariosTopSorted(int count)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.NotImplemented
            });
        }

        /// <summary>
        /// The response is a fixed GeolocationFromIPResponse with the coordinates held in one
        /// comma-separated string, city latitude first. Content is set in the object initializer
        /// instead of afterwards.
        /// </summary>
        public Task<HttpResponseMessage> GetGeolocationFromIP()
        {
            var response = new GeolocationFromIPResponse
            {
                Country = "NO",
                Region = "12",
                City = "bergen municipality",
                CityLatLng = "60.334124,5.381013",
                UserIP = "192.168.0.1"
            };

            return Task.FromResult(new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StringContent(JsonConvert.SerializeObject(response))
            });
        }

        /// <summary>
        /// The method waits one second, ignores paging, and always returns the same eight users,
        /// each with PhotoUrl as the photo and no Mobile set.
        /// </summary>
        public async Task<HttpResponseMessage> GetCompanyUsers(PagedRequest paging)
        {
            await Task.Delay(1000);
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new GetSimplifiedUsersResponse
            {
                Users = new List<SimpleUser>
                {
                    new SimpleUser { UserId = 2, Name = "Tor Hansen", Role = "admin", ProfilePhoto = this.PhotoUrl},
                    new SimpleUser { UserId = 6, Role = "admin", Name = "Nils Dahl", ProfilePhoto = this.PhotoUrl},
                    new SimpleUser { UserId = 4, Name = "Lars Cabrera", Role = "user", ProfilePhoto = this.PhotoUrl},
                    new SimpleUser { UserId = 3, Role = "admin", Name = "Per Strand", ProfilePhoto = this.PhotoUrl},
                    new SimpleUser { UserId = 7, Role = "admin", Name = "Test1", ProfilePhoto = this.PhotoUrl},
                    new SimpleUser { UserId = 8, Role = "admin", Name = "Test2", ProfilePhoto = this.PhotoUrl},
                    new SimpleUser { UserId = 9, Role = "admin", Name = "Test3", ProfilePhoto = this.PhotoUrl},
                    new SimpleUser { UserId = 10, Role = "admin", Name = "Test4", ProfilePhoto = this.PhotoUrl}
                }
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return result;
        }

        /// <summary>
        /// Both arguments are ignored. Key and PresignedUrl are both serialized as empty strings.
        /// </summary>
        public Task<HttpResponseMessage> GetAlertAttachmentUploadlink(long alertId, string extension)
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new AlertAttachmentUploadLinkResponse()
            {
                Key = "",
                PresignedUrl = ""
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return Task.FromResult(result);
        }

        /// <summary>
        /// There is no await in this async method, so it finishes before returning and gives an
        /// already-completed task with the same empty link object as the attachment variant.
        /// </summary>
        public async Task<HttpResponseMessage> GetProfilePhotoUploadLink()
        {
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            var response = new AlertAttachmentUploadLinkResponse()
            {
                Key = "",
                PresignedUrl = ""
            };

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return result;
        }

        /// <summary>
        /// After a one-second delay, one of three outcomes is picked with equal odds: a 500 with no
        /// body, an empty single-page list, or req.PageSize generated alerts. This lets error and
        /// empty states be tested. req must be non-null, and Statuses must be non-null on the
        /// generated path.
        /// </summary>
        public async Task<HttpResponseMessage> GetMyAlerts(GetAlertsRequest req)
        {
            await Task.Delay(1000);
            // The draw is 0, 1 or 2. A value of 1 means failure, 2 means an empty list, and 0
            // falls through to the generated list.
            var choice = Rand.Next(0, 3);
            if (choice == 1)
            {
                // No Content is set on this response, so callers must not read a body when the
                // status is not a success.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
            if(choice == 2)
            {
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                AlertList emptyList = new AlertList()
                {
                    Alerts = new List<AlertSummary>(),
                    PageCount = 1
                };
                response.Content = new StringContent(JsonConvert.SerializeObject(emptyList));
                return response;
            }

            var result = new HttpResponseMessage(HttpStatusCode.OK);
            AlertList response2 = new AlertList
            {
                Alerts = new List<AlertSummary>(),
                PageCount = 1
            };
            
            // The alerts get AlertIds 1 to PageSize on every page. Page numbers are visible only
            // through the Title prefix.
            for (int i = 0; i < req.PageSize; i++)
            {
                var alertType = (MockAlertType)Rand.Next(0, 3);

                // Next(0, Length) picks an enum value below the number of requested statuses. For
                // example, two requested statuses yield enum value 0 or 1 by name. An empty array
                // gives Next(0, 0), which returns 0.
                var stat = (MockAlertStatus)Rand.Next(0, req.Statuses.Length);
                var statusResult = stat.ToString();
                // With exactly one requested status, the caller's string is used as given, so a
                // filtered view never shows another status. With two or more, the enum name chosen
                // above is used instead of the request strings.
                if (req.Statuses.Length == 1)
                {
                    statusResult = req.Statuses[0];
                }

                // SentTs is moved back by 0 to 71 hours and then 0 to 49 more minutes, so the
                // alerts spread over about three days in no set order.
                response2.Alerts.Add(
                    new AlertSummary()
                    {
                        AlertId = i + 1,
                        AlertType = alertType.ToString(),
                        CanUpdateAndClose = true,
                        Message = $"Mock test message med lang tekst som kanskje deles over flere linjer sdfdsfdsfds sd fsdfsd  {i}",
                        SentTs = DateTime.Now.AddHours(
                            -Rand.Next(0,72)
                        ).AddMinutes(
                            -Rand.Next(0,50)
                        ),
                        SimulationMode = false,
                        Title = $"{req.Page} Mock title {i}",
                        Status = statusResult
                    }
                );
            }

            result.Content = new StringContent(JsonConvert.SerializeObject(response2));

            return result;
        }

        /// <summary>
        /// This is like GetMyAlerts, but with no failure or empty branch. Every call waits one
        /// second and returns req.PageSize alerts stamped with the current time and titled without
        /// the page number.
        /// </summary>
        public async Task<HttpResponseMessage> GetAllAlerts(GetAlertsRequest req)
        {
            await Task.Delay(1000);
            var result = new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.OK
            };

            AlertList response = new AlertList
            {
                Alerts = new List<AlertSummary>(),
                PageCount = 1
            };



            for (int i = 0; i < req.PageSize; i++)
            {
                var alertType = (MockAlertType)Rand.Next(0, 3);

                // The status rule matches GetMyAlerts. One requested status is copied as given;
                // otherwise an enum value below the number of requested statuses is used by name,
                // and an empty array gives 0.
                var stat = (MockAlertStatus)Rand.Next(0, req.Statuses.Length);
                var statusResult = stat.ToString();
                if (req.Statuses.Length == 1)
                {
                    statusResult = req.Statuses[0];
                }

                response.Alerts.Add(
                    new AlertSummary()
                    {
                        AlertId = i + 1,
                        AlertType = alertType.ToString(),
                        CanUpdateAndClose = true,
                        Message = $"Mock test message med lang tekst som kanskje deles over flere linjer sdfdsfdsfds sd fsdfsd  {i}",
                        SentTs = DateTime.Now,
                        SimulationMode = false,
                        Title = $"Mock title {i}",
                        Status = statusResult
                    }
                );
            }

            result.Content = new StringContent(JsonConvert.SerializeObject(response));

            return result;
        }

        /// <summary>
        /// Neither id is read, and the response is 501 with no content.
        /// </summary>
        public Task<HttpResponseMessage> GetScenario(long id, long customerId)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.NotImplemented
            });
        }

        /// <summary>
        /// The scenario is not sent. The 501 response carries no body, so a SendAlertResponse
        /// cannot be read from it.
        /// </summary>
        public Task<HttpResponseMessage> SendScenario(long id, long customerId, SendScenarioRequest request)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                StatusCode = HttpStatusCode.NotImplemented
            });
        }
    }
}
