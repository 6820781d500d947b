// Stands in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, billing, the guide and
// avatars), which MonoGame does not have. Written from the game's calls: on this machine nobody is
// signed in and the game is a trial; only a test's own call signs a gamer in or buys the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Runs the guide: a message box shown by Guide closes on the next update.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// The game the component was built with; AvatarRenderer draws on its graphics device.
        /// </summary>
        internal static Game CurrentGame;

        public GamerServicesComponent(Game game)
            : base(game)
        {
            CurrentGame = game;
        }

        public override void Update(GameTime gameTime)
        {
            Guide.IsVisible = false;
            base.Update(gameTime);
        }
    }

    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        static bool isTrialMode = true;

        /// <summary>
        /// True until a test calls SimulatePurchase: this machine has no licence.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        /// <summary>
        /// True while a message box is up.
        /// </summary>
        public static bool IsVisible { get; internal set; }

        /// <summary>
        /// Turns the game into a purchased one. Only tests call this.
        /// </summary>
        public static void SimulatePurchase()
        {
            isTrialMode = false;
        }

        /// <summary>
        /// Takes the purchase back, so the tests after a full-game test see a trial again.
        /// </summary>
        public static void SimulateRefund()
        {
            isTrialMode = true;
        }

        /// <summary>
        /// There is no marketplace here, so nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Shows the box on standard output; it stays up until the next GamerServicesComponent update.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            IsVisible = true;
            CompletedResult result = new CompletedResult(state);
            if (callback != null)
                callback(result);
            return result;
        }
    }

    /// <summary>
    /// An IAsyncResult that is complete from the start.
    /// </summary>
    internal class CompletedResult : IAsyncResult
    {
        readonly ManualResetEvent handle = new ManualResetEvent(true);

        public CompletedResult(object state)
        {
            AsyncState = state;
        }

        public object Data;
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return handle; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }

    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected set; }
    }

    /// <summary>
    /// The signed-in gamer of each controller; null where nobody is signed in.
    /// </summary>
    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }

        internal void Set(PlayerIndex index, SignedInGamer gamer)
        {
            gamers[(int)index] = gamer;
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        readonly GamerProfile profile = new GamerProfile();

        SignedInGamer(string gamertag, PlayerIndex index)
        {
            Gamertag = gamertag;
            PlayerIndex = index;
            Privileges = new GamerPrivileges { AllowPurchaseContent = true };
            Avatar = AvatarDescription.CreateRandom();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
        internal AvatarDescription Avatar;

        public GamerProfile GetProfile()
        {
            return profile;
        }

        /// <summary>
        /// Signs a gamer in on a controller, as a test does; raises SignedIn.
        /// </summary>
        public static SignedInGamer SimulateSignIn(PlayerIndex index, string gamertag)
        {
            SimulateSignOut(index);
            SignedInGamer gamer = new SignedInGamer(gamertag, index);
            Gamer.SignedInGamers.Set(index, gamer);
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
            return gamer;
        }

        /// <summary>
        /// Signs out the gamer of a controller, as a test does; raises SignedOut.
        /// </summary>
        public static void SimulateSignOut(PlayerIndex index)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[index];
            if (gamer == null)
                return;
            Gamer.SignedInGamers.Set(index, null);
            if (SignedOut != null)
                SignedOut(null, new SignedOutEventArgs(gamer));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerProfile
    {
        /// <summary>
        /// A 64x64 grey picture as an uncompressed 24-bit BMP.
        /// </summary>
        public Stream GetGamerPicture()
        {
            const int size = 64;
            int imageBytes = size * size * 3;
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write((byte)'B'); w.Write((byte)'M');
            w.Write(54 + imageBytes); w.Write(0); w.Write(54);
            w.Write(40); w.Write(size); w.Write(size);
            w.Write((short)1); w.Write((short)24);
            w.Write(0); w.Write(imageBytes); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            for (int i = 0; i < imageBytes; i++)
                w.Write((byte)128);
            w.Flush();
            stream.Position = 0;
            return stream;
        }
    }

    public class AvatarDescription
    {
        static readonly Random random = new Random();

        AvatarDescription(byte[] description)
        {
            Description = description;
        }

        public byte[] Description { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            byte[] bytes = new byte[1021];
            lock (random)
                random.NextBytes(bytes);
            return new AvatarDescription(bytes);
        }

        /// <summary>
        /// Completes at once and calls back with the gamer's description.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            SignedInGamer signedIn = gamer as SignedInGamer;
            CompletedResult result = new CompletedResult(state);
            result.Data = signedIn != null ? signedIn.Avatar : CreateRandom();
            if (callback != null)
                callback(result);
            return result;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((CompletedResult)result).Data;
        }
    }

    public enum AvatarRendererState
    {
        Loading,
        Ready,
        Unavailable
    }

    public enum AvatarMouth
    {
        Neutral,
        Happy,
        Sad,
        Angry
    }

    public enum AvatarEye
    {
        Neutral,
        Happy,
        Squint,
        Angry
    }

    public enum AvatarEyebrow
    {
        Neutral,
        Raised,
        Angry
    }

    public struct AvatarExpression
    {
        public AvatarMouth Mouth { get; set; }
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
    }

    /// <summary>
    /// A built-in avatar animation; the game only keeps fields of this type.
    /// </summary>
    public class AvatarAnimation
    {
    }
}
