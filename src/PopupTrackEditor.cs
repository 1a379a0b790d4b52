/*
 * Admin popup that shows one track's fields as plain text. Show keeps the track, so the save and
 * remove buttons can send it to the database, and opens the popup through the UIAnimation on the
 * same object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Editor popup for admins: opened on a track, it shows the track's fields.
/// </summary>
public class PopupTrackEditor : MonoBehaviour
{
    public Text fieldsText;

    public Track track;

    private UIAnimation anim;

    void Awake()
    {
        // Relies on a UIAnimation on this object, which the scene's Popup helper adds.
        anim = GetComponent<UIAnimation>();
    }

    public void Show(Track _track)
    {
        track = _track;
        fieldsText.text = "id: " + track.id
            + "\nname: " + track.name
            + "\nartist: " + track.artist
            + "\nsource: " + track.source
            + "\nnote: " + track.note
            + "\nurlAudio: " + track.urlAudio
            + "\nurlMidi: " + track.urlMidi
            + "\nspeed: " + track.speed
            + "\nsmoothCam: " + track.smoothCam
            + "\nlevel: " + track.level;

        anim.Show();
    }
}
