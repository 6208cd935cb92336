/*
 * Kinds of call; the numbers equal Android's call-log type codes.
 */
namespace WelriVo.Model
{
    public enum CallType
    {
        Incoming = 1,
        Outgoing = 2,
        Missed = 3
    }
}
