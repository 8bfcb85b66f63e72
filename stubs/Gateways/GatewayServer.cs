// Stand-in server: the SMS gateway, the recipients' platform, the BASE portal and the INCM service
// are outside servers that can't be had here. This one program answers for all four on
// http://localhost:5080. It writes one line for each request it accepts and answers 400 to one it
// can't serve; it delivers nothing further.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Gateways
{
    public static class GatewayServer
    {
        public const string DefaultUrl = "http://localhost:5080";

        private static readonly JsonSerializerOptions logFormat = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : DefaultUrl).WaitForShutdown();
        }

        /// <summary>Starts the stand-in on the given URL and returns it running.</summary>
        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add(url);

            app.MapPost("/sms", (SmsRequest sms) =>
                sms.Receivers == null || sms.Receivers.Count == 0 || string.IsNullOrEmpty(sms.MessageBody) || !sms.Receivers.All(number => Regex.IsMatch(number ?? "", @"^\+?[0-9]+$"))
                    ? Results.BadRequest() : Accept("SMS", sms));
            app.MapPost("/nie", (NieRequest nie) =>
                string.IsNullOrEmpty(nie.ReceiverOrganization) ? Results.BadRequest() : Accept("NIE message", nie));
            app.MapPost("/base", (BaseRequest request) =>
                string.IsNullOrEmpty(request.RequestBatchId) ? Results.BadRequest() : Accept("BASE request", request));
            app.MapPost("/incm", (IncmRequest request) =>
                string.IsNullOrEmpty(request.RequestId) ? Results.BadRequest() : Accept("INCM request", request));

            app.Start();
            return app;
        }

        private static IResult Accept(string what, object request)
        {
            Console.WriteLine($"{what}: {JsonSerializer.Serialize(request, logFormat)}");
            return Results.Ok();
        }
    }

    public record SmsRequest(string SenderName, List<string> Receivers, string MessageBody, bool DeliveryReport, string LoggedCompanyCode, string ResponsibleUser);

    public record NieRequest(string Subject, string SenderOrganization, string ReceiverOrganization, Guid Receiver, string LoggedCompanyCode, string ResponsibleUser);

    public record BaseRequest(string SenderOrgName, string SenderUser, string Operation, string Mode, string RequestBatchId);

    public record IncmRequest(string SenderOrgName, string SenderUser, string Operation, string RequestId);
}
