/*
 * Plays back one fighter animation and exposes the data of the frame under its playback clock:
 * texture, damage, hit area and two collision boxes. The frame tables for every AnimationType are
 * read once from a text file into a static dictionary that all instances share, and the first
 * constructor call loads it if nothing has yet. Update advances the clock, restarts looping types
 * and holds the others on their last frame. The frame accessors then index the shared table by
 * type and CurrFrame, so they throw if that type was never read from the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MyFightEngine;

namespace AvatarFighter
{
    public class MyAnimation
    {
        /// <summary>
        /// Frame n starts at n/30 seconds, so a 15-frame animation lasts 0.5 s.
        /// </summary>
        public const int AnimationFPS = 30;
        public const float SpriteScale = 0.75f;

        public bool threwAttack;
        public bool justBlocked;
        public bool justHit;

        /// <summary>
        /// A value of -1 means not connected. Any value of 0 or more counts the seconds since
        /// Connected was set true, and Update advances it. Setting Connected true again resets it
        /// to 0.
        /// </summary>
        public float _connected = -1;
        public bool Connected
        {
            get { return _connected >= 0; }
            set { _connected = (value ? 0 : -1); }
        }
        
        /// <summary>
        /// Playback position; CurrFrame is derived from it, and Update pins it to AnimTimeLength
        /// for non-looping types.
        /// </summary>
        public TimeSpan animTime;
        public AnimationType type;

        /// <summary>
        /// Shared by all instances and keyed by type. ReadXML builds a new dictionary and swaps it
        /// in whole instead of filling this one in place.
        /// </summary>
        static Dictionary<AnimationType, Frame[]> animations;

        public MyAnimation(AnimationType type)
        {
            this.type = type;
            this.animTime = TimeSpan.Zero;
            // Only the first construction loads here; an explicit InitAnims call reads the file
            // again and replaces the table.
            if (animations == null)
                InitAnims();
        }
        void AddAnimation(AnimationType type, Frame[] frames)
        {
            // Dictionary.Add throws if this type is already in the shared table.
            animations.Add(type, frames);
        }

        public static void InitAnims()
        {
            ReadXML("Content/animations.txt");
        }

        #region Serialization
        /// <summary>
        /// Reads blocks made of a type-name line, a repeats line, then frame lines "texFile,
        /// damage, rect, rect, rect" until a line without a comma. This is the format WriteXML
        /// prints.
        /// </summary>
        static void ReadXML(string file)
        {
            Dictionary<AnimationType, Frame[]> animT = new Dictionary<AnimationType, Frame[]>();

            using (System.IO.StreamReader rdr = new System.IO.StreamReader(file))
            {
                int repeats = 0;
                string line = null;
                AnimationType t = AnimationType.Idle_Li;
                line = rdr.ReadLine();
                while (line != null)
                {
                    List<Frame> frames = new List<Frame>();
                    try
                    {
                        // Matching is case-sensitive; a name that isn't in the enum throws and is
                        // handled by the catch below.
                        t = (AnimationType)Enum.Parse(typeof(AnimationType), line, false);
                        line = rdr.ReadLine();
                        // The block's repeats value is stored in each of its frames.
                        repeats = int.Parse(line);
                        do
                        {
                            line = rdr.ReadLine();
                            if (line == null) break;
                            string[] data;
                            try { data = line.Split(','); }
                            catch { break; }
                            // A line without a comma ends the block and stays in line, so the
                            // outer loop parses it as the next type name.
                            if (data.Length <= 1) break;
                            // Relies on the exact rectangle format written in the file
                            var c = data[2].Split(new char[] { ':', ' ', '}' });
                            // Each rectangle is parsed from XNA's Rectangle text. For " {X:0 Y:0
                            // Width:10 Height:20}", splitting on ':', ' ' and '}' gives "0", "0",
                            // "10" and "20" at indexes 2, 4, 6 and 8.
                            var cc = data[3].Split(new char[] { ':', ' ', '}' });
                            var ccc = data[4].Split(new char[] { ':', ' ', '}' });

                            frames.Add(new Frame(
                            data[0], int.Parse(data[1]),
                            new Rectangle(int.Parse(c[2]), int.Parse(c[4]), int.Parse(c[6]), int.Parse(c[8])),
                            new Rectangle(int.Parse(cc[2]), int.Parse(cc[4]), int.Parse(cc[6]), int.Parse(cc[8])),
                            new Rectangle(int.Parse(ccc[2]), int.Parse(ccc[4]), int.Parse(ccc[6]), int.Parse(ccc[8])),
                            repeats));
                        }
                        while (line.Split(',').Length > 1);
                        // If the name is not in the enum, or a line fails to parse, that block is
                        // dropped and reading goes on from the next line. A name that appears
                        // twice keeps its first block; line already holds the next name.
                        if (!animT.ContainsKey(t))
                            animT.Add(t, frames.ToArray());
                    }
                    catch
                    {
                        // After a failure, reading resumes by treating the next line as a type
                        // name.
                        line = rdr.ReadLine();
                        continue;
                    }
                }
            }

            animations = animT;
        }

        public static void WriteXML()
        {
            foreach (var a in animations)
            {
                System.Console.WriteLine(a.Key);
                // Prints the repeats of the first frame, or 1 for a block with no frames, because
                // repeats is stored per frame but read per block.
                System.Console.WriteLine(a.Value.Length > 0 ? a.Value[0].repeats : 1);
                foreach (var f in a.Value)
                {
                    // The rectangles are printed through their ToString form, which is the text
                    // that ReadXML splits apart.
                    System.Console.Write(string.Format("{0}, {1}, {2}, {3}, {4}\n", f.texFile, f.damage, f.hitArea, f.collision, f.collision2));
                }
            }
        }
        #endregion

        /// <summary>
        /// Looping types restart at time zero when they reach their end; all other types hold their
        /// last frame.
        /// </summary>
        bool looping
        {
            get
            {
                switch (this.type)
                {
                    case AnimationType.Special_Ball:
                    case AnimationType.MoveForward:
                    case AnimationType.MoveBackward:
                    case AnimationType.Stance_Mid:
                    case AnimationType.Stance_Low:
                    case AnimationType.SuperThrow:
                    case AnimationType.Hit_SuperThrown:
                    case AnimationType.DashForward:
                    case AnimationType.Flip:
                        return true;
                }
                if (this.type == AnimationType.Idle_Li || this.type == AnimationType.Idle_Mike)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Returns false only when a non-looping type ordered before Special_END has reached its
        /// end. Example: with 10 frames the length is 0.333 s, and a step that takes animTime to
        /// 0.35 s resets a looping type to 0, dropping the 0.017 s overshoot.
        /// </summary>
        public bool Update(TimeSpan elapsedTime)
        {
            if (_connected >= 0)
            _connected += (float)elapsedTime.TotalSeconds;

            animTime += elapsedTime;
            if (animTime >= AnimTimeLength)
            {
                if (looping)
                    animTime = TimeSpan.Zero;
                else
                {
                    this.animTime = AnimTimeLength;
                    // A non-looping animation holds on its last frame. It returns false (finished)
                    // only for types ordered before Special_END, which depends on the enum order.
                    if (type < AnimationType.Special_END)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True for the listed types. The two shoulder-charge types return true only until
        /// Connected is set.
        /// </summary>
        public bool ignoreMinDistance
        {
            get
            {
                switch (this.type)
                {
                    case AnimationType.Special_Ball:
                    case AnimationType.Special_YangKickLight:
                    case AnimationType.Throw:
                    case AnimationType.SuperThrow:
                    case AnimationType.Hit_SuperThrown:
                    case AnimationType.Hit_Thrown:
                        return true;
                }
                if (this.type == AnimationType.Jeffy_ShoulderCharge || this.type == AnimationType.Jeffy_ShoulderChargeLight)
                    return !Connected;
                return false;
            }
        }
        /// <summary>
        /// False for the listed types and true for every other type.
        /// </summary>
        public bool cancelOnLanding
        {
            get
            {
                switch (this.type)
                {
                    case AnimationType.Special_DragonPunchHigh:
                    case AnimationType.Special_DragonPunch:
                    case AnimationType.Ultimate_Jeffy:
                    case AnimationType.Ultimate_Boxer:
                    case AnimationType.Ultimate_Alien:
                    case AnimationType.Ultimate_SomeGirl:
                    case AnimationType.SuperThrow:
                    case AnimationType.Hit_SuperThrown:
                    case AnimationType.Hit_Thrown:
                    case AnimationType.Hit_High_Short:
                    case AnimationType.Hit_Mid_Short:
                    case AnimationType.Hit_High:
                    case AnimationType.Hit_Mid:
                    case AnimationType.Hit_Stun:
                    case AnimationType.Hit_Swept:
                    case AnimationType.Fall:
                    case AnimationType.Dead:
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Frame count divided by 30; for example, 12 frames last 0.4 s.
        /// </summary>
        public TimeSpan AnimTimeLength { get { return TimeSpan.FromSeconds(animations[type].Length / (float)AnimationFPS); } }
        public int AnimFrameLength { get { return animations[type].Length; } }

        /// <summary>
        /// The getter floors animTime times 30 and clamps the result to the last index: a 12-frame
        /// animation held at 0.4 s gives 12, which is clamped to 11. The setter maps frame 6 to 0.2
        /// s.
        /// </summary>
        public int CurrFrame { get { return (int)MathHelper.Clamp((float)((animTime).TotalSeconds * AnimationFPS), 0, AnimFrameLength - 1); } set { animTime = TimeSpan.FromSeconds(value / (float)AnimationFPS); } }

        /// <summary>
        /// These accessors read the shared table for the current type at CurrFrame.
        /// </summary>
        public Rectangle Collision { get { return animations[type][CurrFrame].collision; } }
        public Rectangle Collision2 { get { return animations[type][CurrFrame].collision2; } }
        public int Damage { get { return animations[type][CurrFrame].damage; } }
        public Rectangle HitArea { get { return animations[type][CurrFrame].hitArea; } }
        public int MayaFrameIdx { get { return animations[type][CurrFrame].mayaFrameIdx; } }
        public Texture2D Texture { get { return animations[type][CurrFrame].texture; } }
    }
}
