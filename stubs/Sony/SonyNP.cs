// Stands in for the PSN plugin (Sony.NP): a local stand-in for the PSN service that keeps its data in files under $PSN_DATA_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Sony.NP.Messages
{
	public class PluginMessage
	{
	}

	public delegate void EventHandler(PluginMessage msg);
}

namespace Sony.NP
{
	public enum ErrorCode
	{
		OK,
		NotSignedIn,
		NotConnected,
		NotFound,
		InvalidArgument,
	}

	public struct ResultCode
	{
		public ErrorCode lastError;
		public int lastErrorSCE;
	}

	// The service's answer to a request: its error and result are there once isDone, ANSWER_TIME seconds
	// of real time after the request was made.
	public class Request<T>
	{
		public const float ANSWER_TIME = 0.25f;
		float mAnswerAt = Time.realtimeSinceStartup + ANSWER_TIME;
		public ErrorCode error;
		public T result;

		public bool isDone
		{
			get { return Time.realtimeSinceStartup >= mAnswerAt; }
		}

		internal static Request<T> Answer(ErrorCode error, T result)
		{
			return new Request<T>() { error = error, result = result };
		}
	}

	// The files: user.txt (id, online name), offline (present = no network), friends.txt (online names),
	// trophies.txt (unlocked ids), board_<id>.txt (score, name, comment), storage_<user>_<slot>.bin.
	static class Store
	{
		public static string PathOf(string name)
		{
			string dir = Environment.GetEnvironmentVariable("PSN_DATA_DIR");
			if (string.IsNullOrEmpty(dir))
				dir = Path.Combine(Path.GetTempPath(), "psn-data");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		public static string[] Lines(string name)
		{
			string path = PathOf(name);
			return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).ToArray() : new string[0];
		}
	}

	public static class User
	{
		static bool mSignedIn;

		// The local account; made from the system's user name on first use.
		static string[] Account()
		{
			string[] account = Store.Lines("user.txt");
			if (account.Length < 2)
			{
				account = new string[] { "1", Environment.UserName };
				File.WriteAllLines(Store.PathOf("user.txt"), account);
			}
			return account;
		}

		public static int GetCurrentUserId()
		{
			return int.Parse(Account()[0]);
		}

		public static string GetCurrentUserName()
		{
			return Account()[1];
		}

		public static Request<bool> SignIn()
		{
			mSignedIn = !File.Exists(Store.PathOf("offline"));
			return Request<bool>.Answer(mSignedIn ? ErrorCode.OK : ErrorCode.NotConnected, mSignedIn);
		}

		// Losing the network signs the user out of PSN.
		public static bool IsSignedIn()
		{
			return mSignedIn && !File.Exists(Store.PathOf("offline"));
		}
	}

	public static class Trophies
	{
		public class TrophyData
		{
			public int trophyId;
			public bool unlocked;
		}

		public static event Messages.EventHandler OnGotTrophyInfo;
		public static event Messages.EventHandler OnTrophyError;

		static ResultCode mLastError;

		// A trophy already held is accepted again and kept as it is. A newly unlocked trophy changes the
		// trophy info, which is reported through OnGotTrophyInfo.
		public static ErrorCode AwardTrophy(int index)
		{
			if (index < 0)
			{
				mLastError = new ResultCode() { lastError = ErrorCode.InvalidArgument, lastErrorSCE = (int)ErrorCode.InvalidArgument };
				if (OnTrophyError != null)
					OnTrophyError(new Messages.PluginMessage());
				return ErrorCode.InvalidArgument;
			}
			if (!GetCachedTrophyData().Any(t => t.trophyId == index))
			{
				File.AppendAllText(Store.PathOf("trophies.txt"), index + "\n");
				Debug.Log("PSN: trophy " + index + " awarded");
				RequestTrophyInfo();
			}
			return ErrorCode.OK;
		}

		// Lists the unlocked trophies.
		public static TrophyData[] GetCachedTrophyData()
		{
			return Store.Lines("trophies.txt").Select(l => new TrophyData() { trophyId = int.Parse(l), unlocked = true }).ToArray();
		}

		public static ErrorCode GetLastError(out ResultCode result)
		{
			result = mLastError;
			return mLastError.lastError;
		}

		public static void RequestTrophyInfo()
		{
			if (OnGotTrophyInfo != null)
				OnGotTrophyInfo(new Messages.PluginMessage());
		}
	}

	public static class Ranking
	{
		public class Rank
		{
			public int rank;
			public string onlineId;
			public long score;
			public string comment;
		}

		// Every registered score is an entry; higher scores rank first, equal scores in the order registered.
		static List<Rank> Board(string board)
		{
			List<Rank> ranks = Store.Lines("board_" + board + ".txt").Select(l => l.Split('\t'))
				.Select(f => new Rank() { score = long.Parse(f[0]), onlineId = f[1], comment = f[2] })
				.OrderByDescending(r => r.score).ToList();
			for (int i = 0; i < ranks.Count; i++)
				ranks[i].rank = i + 1;
			return ranks;
		}

		public static Request<int> RegisterScore(string board, long score, string comment)
		{
			if (!User.IsSignedIn())
				return Request<int>.Answer(ErrorCode.NotSignedIn, 0);
			File.AppendAllText(Store.PathOf("board_" + board + ".txt"), score + "\t" + User.GetCurrentUserName() + "\t" + comment + "\n");
			return Request<int>.Answer(ErrorCode.OK, Board(board).Count(r => r.score >= score));
		}

		public static Request<Rank[]> GetRankRange(string board, int startRank, int count)
		{
			if (!User.IsSignedIn())
				return Request<Rank[]>.Answer(ErrorCode.NotSignedIn, null);
			return Request<Rank[]>.Answer(ErrorCode.OK, Board(board).Skip(startRank - 1).Take(count).ToArray());
		}

		// The entries of the user and the user's friends, with their ranks on the whole board.
		public static Request<Rank[]> GetFriendsRanks(string board)
		{
			if (!User.IsSignedIn())
				return Request<Rank[]>.Answer(ErrorCode.NotSignedIn, null);
			List<string> users = Store.Lines("friends.txt").ToList();
			users.Add(User.GetCurrentUserName());
			return Request<Rank[]>.Answer(ErrorCode.OK, Board(board).Where(r => users.Contains(r.onlineId)).ToArray());
		}

		public static Request<bool> ClearBoard(string board)
		{
			if (!User.IsSignedIn())
				return Request<bool>.Answer(ErrorCode.NotSignedIn, false);
			File.Delete(Store.PathOf("board_" + board + ".txt"));
			return Request<bool>.Answer(ErrorCode.OK, true);
		}
	}

	// Per-user data slots kept by the service.
	public static class TitleStorage
	{
		static string FileOf(int slot)
		{
			return Store.PathOf("storage_" + User.GetCurrentUserId() + "_" + slot + ".bin");
		}

		public static Request<bool> Save(int slot, byte[] data)
		{
			if (!User.IsSignedIn())
				return Request<bool>.Answer(ErrorCode.NotSignedIn, false);
			File.WriteAllBytes(FileOf(slot), data);
			return Request<bool>.Answer(ErrorCode.OK, true);
		}

		public static Request<byte[]> Load(int slot)
		{
			if (!User.IsSignedIn())
				return Request<byte[]>.Answer(ErrorCode.NotSignedIn, null);
			if (!File.Exists(FileOf(slot)))
				return Request<byte[]>.Answer(ErrorCode.NotFound, null);
			return Request<byte[]>.Answer(ErrorCode.OK, File.ReadAllBytes(FileOf(slot)));
		}
	}
}
