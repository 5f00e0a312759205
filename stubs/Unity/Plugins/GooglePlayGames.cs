// Stand-in for the Google Play Games plug-in: PlayGamesPlatform as Social.Active, signing in a
// local player and keeping the best score per leaderboard for the run.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform _instance;

        readonly LocalPlayer _localUser = new LocalPlayer();
        readonly Dictionary<string, long> _bestScores = new Dictionary<string, long>();

        public static PlayGamesPlatform Instance { get { return _instance ?? (_instance = new PlayGamesPlatform()); } }

        public static PlayGamesPlatform Activate() { Social.Active = Instance; return Instance; }

        public ILocalUser localUser { get { return _localUser; } }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = _localUser.authenticated;
            if (ok)
            {
                long best;
                if (!_bestScores.TryGetValue(board, out best) || score > best) _bestScores[board] = score;
                Debug.Log("PlayGamesPlatform.ReportScore: " + score + " on " + board + " (best " + _bestScores[board] + ")");
            }
            else Debug.Log("PlayGamesPlatform.ReportScore: " + score + " on " + board + " not sent, not signed in");
            if (callback != null) callback(ok);
        }

        /// <summary>
        /// This prints the best score of this run instead of opening the leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI(string boardId)
        {
            long best;
            if (_bestScores.TryGetValue(boardId, out best))
                Debug.Log("PlayGamesPlatform leaderboard " + boardId + ": 1. " + LocalPlayer.Name + " " + best);
            else
                Debug.Log("PlayGamesPlatform leaderboard " + boardId + ": no scores yet");
        }

        class LocalPlayer : ILocalUser
        {
            public const string Name = "LocalPlayer";

            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                // Sign-in always succeeds at once and shows no UI, unlike the real plug-in, where
                // it can fail or be cancelled.
                authenticated = true;
                Debug.Log("PlayGamesPlatform: signed in as " + Name);
                if (callback != null) callback(true);
            }
        }
    }
}
