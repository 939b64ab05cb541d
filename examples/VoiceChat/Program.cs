using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PrileNia.BlueCloud.Client.Model;
using PrileNia.BlueCloud.Client.Model.Authorization;
using PrileNia.BlueCloud.Client.Model.ExtendedReality;
using PrileNia.BlueCloud.Client.Service;
using PrileNia.BlueCloud.Client.Service.Authorization.V1;
using PrileNia.BlueCloud.Client.Service.ExtendedRealityService.V1;
using PrileNia.VRHub.Client;
using PrileNia.VRHub.Client.EventModel;
using PrileNia.VRHub.Client.Unity.Utilities.Logging;
using PrileNia.VRHub.Client.Utilities.Logging;
using StandIn.BackEnd;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Plays the host's part for a voice chat: starts the back end stand-in (with its hub stand-in)
/// in this process, signs two users up and in, connects both to the world service's lobby and
/// enters one world, then runs the two scripts a Unity app would have, <see cref="Speaker"/> for
/// "alice" and <see cref="Listener"/> for "bob", each frame until alice has said the recording
/// of the stand-in microphone and left and bob has seen her go. Debug lines go to standard
/// output.
///
/// Example:
///   dotnet run --project examples/VoiceChat -- --input examples/VoiceChat/voice.wav --output played.wav
/// </summary>
public static class Program
{
    private const string Usage =
        "usage: VoiceChat [--input WAV] [--output WAV] [--muteMicrophone true|false] [--mutePlayer true|false]";

    private const long WorldId = 1;

    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

    public static int Main(string[] args)
    {
        Dictionary<string, string> options = new Dictionary<string, string>
        {
            ["input"] = Path.Combine(AppContext.BaseDirectory, "voice.wav"),
            ["output"] = "played.wav",
            ["muteMicrophone"] = "false",
            ["mutePlayer"] = "false"
        };
        for (int i = 0; i < args.Length; i += 2)
        {
            if (!args[i].StartsWith("--") || i + 1 == args.Length || !options.ContainsKey(args[i].Substring(2)))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            options[args[i].Substring(2)] = args[i + 1];
        }

        // First of all: the libraries take their loggers in static fields.
        LoggerFactory.SetLoggerFactory(new UnityLoggerFactory());
        Debug.Logged += (type, message) => Console.WriteLine("[" + type + "] " + message);

        Microphone.InputFile = options["input"];
        File.Delete(options["output"]);
        float[] input = WavFile.Read(options["input"], out int channels, out int frequency);
        double talkSeconds = (double)input.Length / channels / frequency;

        using (BackEnd backEnd = BackEnd.Start(0))
        {
            VRHubClientInstance bob = Connect(backEnd, "bob", WorldId);
            VRHubClientInstance alice = Connect(backEnd, "alice", WorldId);

            Listener listener = new Listener
            {
                eventBus = bob.EventBus,
                audioSource = new AudioSource { OutputFile = options["output"] },
                mute = bool.Parse(options["mutePlayer"])
            };
            Speaker speaker = new Speaker
            {
                eventBus = alice.EventBus,
                worldId = WorldId,
                entityName = "alice",
                mute = bool.Parse(options["muteMicrophone"])
            };

            listener.Start();
            speaker.Start();
            Stopwatch clock = Stopwatch.StartNew();
            bool inWorld = true;
            while (inWorld || listener.Speaker != null)
            {
                speaker.Update();
                listener.Update();
                // Alice leaves once the recording is over and her voice activity detection has
                // seen the silence after it (its 0.5 s hangover).
                if (inWorld && clock.Elapsed.TotalSeconds > talkSeconds + 0.7)
                {
                    speaker.OnDestroy();
                    inWorld = false;
                }
                if (clock.Elapsed > Timeout + TimeSpan.FromSeconds(talkSeconds))
                {
                    Console.Error.WriteLine("bob did not see alice leave");
                    return 1;
                }
                Thread.Sleep(10);
            }
            listener.OnDestroy();

            alice.Disconnect();
            bob.Disconnect();
        }

        float[] played = new float[0];
        if (File.Exists(options["output"]))
        {
            played = WavFile.Read(options["output"], out int playedChannels, out int playedFrequency);
            Console.WriteLine("played " + options["output"] + ": " + (double)played.Length / playedChannels / playedFrequency + " s at " + playedFrequency + " Hz");
        }
        else
        {
            Console.WriteLine("played nothing");
        }
        return 0;
    }

    /// <summary>
    /// Signs the user up and in, then connects a client of the world service's lobby and enters
    /// the world (its history, which also makes the hub send it the world's events). The audio
    /// tests join their worlds through it too.
    /// </summary>
    public static VRHubClientInstance Connect(BackEnd backEnd, string username, long worldId)
    {
        ServiceContext context = ServiceFactory.CreateServiceContext(new Uri(backEnd.BaseUrl));
        AuthorizationService authorization = ServiceFactory.CreateService<AuthorizationService>();
        Await<DefaultResult>((ok, fail) => authorization.SignUp(context, SignUpParameters.NewSignUpParameters()
            .WithUsername(username).WithEmail(username + "@example.com").WithPassword("Secret-123").WithFullname(username).Build(), ok, fail));
        Await<DefaultResult>((ok, fail) => authorization.VerifySignedUp(context, VerifySignedUpParameters.NewVerifySignedUpParameters()
            .WithUsernameOrEmail(username).WithOtp(backEnd.LastOneTimeCode(username)).Build(), ok, fail));
        Await<SignInResult>((ok, fail) => authorization.SignIn(context, SignInParameters.NewSignInParameters()
            .WithUsernameOrEmail(username).WithPassword("Secret-123").Build(), ok, fail));

        ExtendedRealityService extendedReality = ServiceFactory.CreateService<ExtendedRealityService>();
        DiscoverServiceResult service = Await<DiscoverServiceResult>((ok, fail) => extendedReality.DiscoverService(context,
            DiscoverServiceParameters.NewDiscoverServiceParameters().WithInstanceName("lobby").WithInstanceType("default").Build(), ok, fail));
        ClientInstanceParameters.Builder parameters = service.GetClientInstanceParameters();
        Await<ExchangeSecretResult>((ok, fail) => extendedReality.GenerateAndExchangeSecret(context, parameters,
            ExchangeSecretParameters.NewExchangeSecretParameters().Build(), ok, fail));
        VRHubClientInstance client = Await<VRHubClientInstance>((ok, fail) => extendedReality.CreateClientInstance(context, parameters, ok));
        extendedReality.ConnectToInstance(context, client);

        Event done = client.EventBus.RequestReply(Event.NewEvent().withActivity("history::get").withWorldId(worldId)
            .withCorrelationIdAutoGuid().Build(), Timeout.TotalSeconds);
        if (done == null)
        {
            throw new TimeoutException(username + " did not enter the world");
        }
        Console.WriteLine(username + " is in world " + worldId);
        return client;
    }

    private static T Await<T>(Action<ResultHandler<T>, ErrorHandler> call)
    {
        T result = default(T);
        ErrorResult error = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            call((sender, r) => { result = r; done.Set(); }, (sender, e) => { error = e; done.Set(); });
            if (!done.Wait(Timeout) || error != null)
            {
                throw new InvalidOperationException("call failed: " + error);
            }
        }
        return result;
    }
}
