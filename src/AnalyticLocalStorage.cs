/*
 * Saves each queue of unsent analytics events as a JSON file in the persistent data folder, named
 * by a page counter kept in PlayerPrefs. Init must run first: it restores the counter and
 * subscribes GotUserID to settings updates, which sends every saved page, deletes its file and
 * resets the counter to zero.
 */
using System.Collections;
using System.IO;

/// <summary>
/// Class for storing unsent analytics locally to prevent data loss
/// </summary>
public class AnalyticLocalStorage {
    private const string PREFS_KEY = "num_analytics_pages";
    private const string SAVE_FILE = "cached_analytics_";


	/// <summary>
	/// Next page index to write and the number of pages GotUserID scans; after three saves it is 3,
	/// so files 0 to 2 exist.
	/// </summary>
	private int m_numPages;

	/// <summary>
	/// Constructor
	/// </summary>
	public AnalyticLocalStorage() {
	}

    /// <summary>
    /// Initizlizes the local storage
    /// </summary>
    public void Init() {
        m_numPages = UnityEngine.PlayerPrefs.GetInt(PREFS_KEY, 0);
		Evrario.Utils.EvrarioEvents.GameSettingsUpdated += GotUserID;
	}


    /// <summary>
    /// Saves analytic events locally
    /// </summary>
    /// <param name="eventQueue">Analytic events. Should an ArrayList filled with EvrarioData</param>
    public void SaveEvents(ArrayList eventQueue) {
        string json = JSON.JsonEncode(eventQueue);
        string savePath = Path.Combine(UnityEngine.Application.persistentDataPath, SAVE_FILE + m_numPages);

        File.WriteAllText(savePath, json);
        m_numPages++;
        UnityEngine.PlayerPrefs.SetInt(PREFS_KEY, m_numPages);
    }

    /// <summary>
    /// Gets triggered when the player's ID was recieved
    /// </summary>
    public void GotUserID() {
        for (int i = 0; i < m_numPages; i++) {
            string savePath = Path.Combine(UnityEngine.Application.persistentDataPath, SAVE_FILE + i);
            // Missing page files are skipped, so gaps in the numbering do no harm.
            if (File.Exists(savePath)) {
                var json = File.ReadAllText(savePath);
                var data = JSON.JsonDecode(json) as ArrayList;

                // A page that is not a JSON array (e.g. cut short by an interrupted write) is dropped unsent.
                if (data != null) {
                    KangaRequests.KangaAnalytics.AnalyticsOptions opts = new KangaRequests.KangaAnalytics.AnalyticsOptions(new ArrayList(data), false);
                    KangaRequests.KangaAnalytics.Send(opts, null, null);
                }
                File.Delete(savePath);
            }
        }

        // Reset only after the loop, so later saves start again at file 0.
        UnityEngine.PlayerPrefs.SetInt(PREFS_KEY, 0);
        m_numPages = 0;
    }
}
