/*
 * Pairs a Unity Ping with the Time.time at which NetStateChecker started it, so its coroutine can
 * poll the ping and log the request.
 */
using UnityEngine;

public class NetStateCheckerRequest
{
    public NetStateCheckerRequest(float time, Ping ping)
    {
        this.StartTime = time;
        this.ping = ping;
    }

    public float StartTime { get; private set; }
    public Ping ping { get; private set; }

    public override string ToString()
    {
        // Doubled braces are literal braces in string.Format, so the text is wrapped in { }.
        return string.Format("{{NetStateCheckerRequest: StartTime={0}, ping={1}}}", this.StartTime, this.ping.ip);
    }
}
