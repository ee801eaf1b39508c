using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class Extensions
{
    /// <summary>
    /// Each pair is written as key='value', joined by commas inside braces, e.g. {a='1',b='2'}; an
    /// empty dictionary gives {}.
    /// </summary>
    public static String ToDebugString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
    {
        return "{" + string.Join(",", dictionary.Select(kv => $"{kv.Key}='{kv.Value}'").ToArray()) + "}";
    }
}

public class OnlineManager : MonoBehaviour
{
    // Fixed size of random cryptographic salt which
    // is appended before the hash to provide uniqueness
    // to identical pass input hashes.
    private const int SaltByteSize = 20;

    // Fixed size of hash check. Larger is better as it will
    // be more secure but longer to compute (can be a problem on
    // high traffic servers!)
    private const int HashByteSize = 20; // to match SHA1

    // This is known as "strength" or "cost factor". Higher
    // numbers means more intensive hashing process. Take into
    // account that cost is doubled with every added bit.
    private const int HashIterationCount = 100000;

    /// <summary>
    /// Generates a random string of numbers.
    /// </summary>
    /// <param name="saltByteSize">
    /// The byte size of the resultant salt.
    /// Default is 20.
    /// </param>
    public static byte[] GenerateSalt(int saltByteSize = SaltByteSize)
    {
        // Each call returns a new array filled from a cryptographic random source, saltByteSize
        // bytes long.
        using (var rng = new RNGCryptoServiceProvider())
        {
            var randomNumber = new byte[saltByteSize];
            rng.GetBytes(randomNumber);
            return randomNumber;
        }
    }

    /// <summary>
    /// Computes a hashed string from a plaintext string.
    /// </summary>
    /// <param name="password">
    /// The plaintext string to hash.
    /// </param>
    /// <param name="salt">
    /// The generated salt from <see cref="GenerateSalt(int)"/>.
    /// </param>
    /// <param name="iterations">
    /// Default is 100000.
    /// </param>
    /// <param name="hashByteSize">
    /// The byte size of the hashed result.
    /// Default is 20.
    /// </param>
    /// <returns>
    /// A hashed string.
    /// </returns>
    public static byte[] ComputeHash(string password, byte[] salt, int iterations = HashIterationCount, int hashByteSize = HashByteSize)
    {
        // PBKDF2 over the password and salt. The iteration count must be set before GetBytes,
        // because the bytes are derived in that call.
        using (var hashAlgorithm = new Rfc2898DeriveBytes(password, salt))
        {
            hashAlgorithm.IterationCount = iterations;
            return hashAlgorithm.GetBytes(hashByteSize);
        }
    }

    /// <summary>
    /// Performs a webrequest to the Dash Dodge PHP database. You must include all relevent post data
    /// in <paramref name="data"/>
    /// </summary>
    /// <param name="onData">The action performed when the request is complete.
    /// The tuple represents the error code and the echoed string respectively.</param>
    /// <param name="action">The action to perform.</param>
    /// <param name="cmdHashTarget">A comma seperated list of the required parameter names.</param>
    /// <param name="data">The datatable corresponding to user data that is required for the action to complete.</param>
    public static IEnumerator SendWebRequest(Action<(string, string)> onData, string action, string cmdHashTarget, Dictionary<string, string> data)
    {
        // A null table becomes empty so that the fixed fields below can still be added.
        if (data == null) data = new Dictionary<string, string>();

        // These keys overwrite any caller values. They are set before the hash is built so that a
        // target list naming them can find them.
        data["client"] = GlobalManager.ServerClientType;
        data["versioncode"] = GlobalManager.DashDodgeVersionCode.ToString();
        data["action"] = action;
        data["cmdhashtarget"] = cmdHashTarget;

        // Must run after every field it reads is in data. Each name in cmdHashTarget must be a key
        // here, or the dictionary lookup throws KeyNotFoundException.
        data["cmdhash"] = GenerateCmdHash(action, cmdHashTarget, data); //hell yeah cmd hash baby.

        if (GlobalManager.EnableConsoleOutput) print("SENDING DATA: " + data.ToDebugString());
        using var request = UnityWebRequest.Post(GlobalManager.ServerPHP, data);

        // The coroutine resumes here once the request has finished or failed.
        yield return request.SendWebRequest();

        if (onData != null)
        {
            // Transport and HTTP failures are reported as code "-1000" with Unity's error text.
            if (request.isNetworkError || request.isHttpError)
            {
                onData(("-1000", request.error));
            }
            else
            {
                string response = request.downloadHandler.text.Trim();
                (string, string) pair;

                // The reply is split at the first colon, so "3:ok:x" gives ("3", "ok:x"). A reply
                // with no colon, including an empty one, gives ("0", "").
                if (response.Contains(":"))
                {
                    pair = (response.Substring(0, response.IndexOf(":")), response.Substring(response.IndexOf(":") + 1));
                }
                else { pair = ("0", ""); }

                onData(pair);
            }
        }
    }

    /// <summary>
    /// Does the exact same as <see cref="SendWebRequest(Action{(string, string)}, string, string, Dictionary{string, string})"/>, BUT this time you can include binary data like level files.
    /// </summary>
    /// <param name="onData">The action performed when the request is complete.
    /// The tuple represents the error code and the echoed string respectively.</param>
    /// <param name="action">The action to perform.</param>
    /// <param name="cmdHashTarget">A comma seperated list of the required parameter names.</param>
    /// <param name="data">The datatable corresponding to user data that is required for the action to complete.</param>
    /// <param name="binaryData">The binary data to add in the form of name, data pair two-tuple.</param>
    public static IEnumerator SendWebRequestWithBinaryData(Action<(string, string)> onData, string action, string cmdHashTarget, Dictionary<string, string> data, (string, byte[]) binaryData)
    {
        if (data == null) data = new Dictionary<string, string>();

        data["client"] = GlobalManager.ServerClientType;
        data["versioncode"] = GlobalManager.DashDodgeVersionCode.ToString();
        data["action"] = action;
        data["cmdhashtarget"] = cmdHashTarget;

        // The hash covers only the text fields listed in cmdHashTarget, never the binary part.
        data["cmdhash"] = GenerateCmdHash(action, cmdHashTarget, data);

        if (GlobalManager.EnableConsoleOutput) print("SENDING DATA: " + data.ToDebugString());

        // The text fields and the binary part are sent together in one multipart form.
        var form = new WWWForm();
        foreach (var keyPair in data) form.AddField(keyPair.Key, keyPair.Value);
        form.AddBinaryData(binaryData.Item1, binaryData.Item2);

        using var request = UnityWebRequest.Post(GlobalManager.ServerPHP, form);

        yield return request.SendWebRequest();

        if (onData != null)
        {
            if (request.isNetworkError || request.isHttpError)
            {
                onData(("-1000", request.error));
            }
            else
            {
                string response = request.downloadHandler.text.Trim();
                (string, string) pair;

                if (response.Contains(":"))
                {
                    pair = (response.Substring(0, response.IndexOf(":")), response.Substring(response.IndexOf(":") + 1));
                }
                else { pair = ("0", ""); }

                onData(pair);
            }
        }
    }

    /// <summary>
    /// SHA-256 of the action, the version code and the listed fields, returned as 64 lowercase hex
    /// characters. Field order follows targets, e.g. "id,name" with id=5 and name=a gives
    /// "/id:5/name:a" and a count of 2. Empty names, as in "a,,b" or a trailing comma, are skipped
    /// and not counted.
    /// </summary>
    static string GenerateCmdHash(string action, string targets, Dictionary<string, string> data)
    {
        string query = "";

        var targs = targets.Split(',');
        int dataCount = 0;
        foreach (var target in targs)
        {
            if (!string.IsNullOrEmpty(target))
            {
                query += "/" + target + ":" + data[target];
                dataCount++;
            }
        }

        string encoded = string.Format(">DASHDODGE/game/{0}/{1}{2}/{3}/DASHDODGE<", GlobalManager.DashDodgeVersionCode, action, query, dataCount);

        using (var hashAlgorithm = SHA256.Create())
        {
            byte[] hash = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(encoded));

            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));
            return sb.ToString();
        }
    }
}
