// Stand-in for the game's Android ad bridge (AndroidModel): no ad service is rebuilt and nothing is
// shown; each request is recorded for the host to read.
using System.Collections.Generic;

public static class AndroidModel
{
    public static readonly List<string> Requests = new List<string>();

    public static void AdShowVideoAd() { Requests.Add("AdShowVideoAd"); }

    public static void AdShowFailed() { Requests.Add("AdShowFailed"); }
}
