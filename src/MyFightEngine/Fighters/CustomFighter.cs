/*
 * Builds a player-defined fighter by borrowing one of the other fighters' static stats as its move
 * set. After the base constructor has run, it overwrites the specials and ultimate with the
 * player's picks.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    /// <summary>
    /// The player's own fighter: the normal moves of the fighter named by Player.moveSet, the
    /// specials and ultimate chosen on the customize screen.
    /// </summary>
    public class CustomFighter : Avatar
    {
        /// <summary>
        /// MoveSet runs before the base constructor, so it must be static and must handle a null
        /// ply.
        /// </summary>
        public CustomFighter(Player ply, Vector2 pos)
            : base(ply, pos, MoveSet(ply))
        {
            if (ply != null)
            {
                // Writes into slots 0 and 1 of the existing specials array, so that array must
                // already hold two entries. The int is cast without a range check.
                specials[0] = (SpecialMoves)ply.specialA;
                specials[1] = (SpecialMoves)ply.specialB;
                ultimateType = (Ultimates)ply.ultimate;
                // ply.ultimate indexes SpecialMove.ultimates directly, so any value outside its
                // six entries throws here.
                ULT_COOLDOWN = SpecialMove.ultimates[ply.ultimate].ultCooldown;
            }
        }

        static CharacterStats MoveSet(Player ply)
        {
            CharacterStats s;
            // A null ply, or any moveSet not listed (including Abe and Custom), gets Abe.Stats.
            // Kelly maps to Somegirl's table.
            switch (ply != null ? ply.moveSet : CharacterType.Abe)
            {
                case CharacterType.Li: s = Li.Stats; break;
                case CharacterType.Jeffy: s = Jeffy.Stats; break;
                case CharacterType.Alien: s = Alien.Stats; break;
                case CharacterType.Kelly: s = Somegirl.Stats; break;
                case CharacterType.Boxer: s = Boxer.Stats; break;
                default: s = Abe.Stats; break;
            }
            s.character = CharacterType.Custom;
            return s;
        }
    }
}
