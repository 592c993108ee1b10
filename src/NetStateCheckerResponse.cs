/// <summary>
/// Carries to onNetStateCheckEnds listeners the outcome set by NetStateChecker (true when the wait
/// stayed under PingMaxSeconds) together with its originating request, whose ToString is nested in
/// this one.
/// </summary>
public class NetStateCheckerResponse
{
    public NetStateCheckerResponse(bool ok, NetStateCheckerRequest request)
    {
        this.Ok = ok;
        this.Request = request;
    }

    public bool Ok { get; private set; }

    public NetStateCheckerRequest Request { get; private set; }

    public override string ToString()
    {
        return string.Format("{{NetStateCheckerResponse: Ok={0}, Request={1}}}", this.Ok, this.Request);
    }
}
