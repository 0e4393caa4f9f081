/*
 * Wwise event IDs, kept as static fields that the skill states pass to AkSoundEngine.PostEvent to
 * play their sounds.
 */
namespace Bomber
{
    public static class Sounds
    {
        public static readonly uint Detonate = 3933399908;
        public static readonly uint Attach = 1272089243;
        public static readonly uint M1 = 2789600066;
        public static readonly uint Util = 580550320;
        public static readonly uint SpecIn = 394840748;
        public static readonly uint SpecIn2 = 3092712694;
        public static readonly uint SpecOut = 3209170251;
        public static readonly uint Enemy_Attach = 1781417189;

        public static readonly uint BOMBER_NUKEEXPLOSION = 2588893457;
    }
}
