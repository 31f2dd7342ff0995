/*
 * Plays the clip at an index through one AudioSource, replacing whatever clip it held.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public	AudioClip[]		m_arrSound;
	public	AudioSource		m_AudioSource;

	public	void PlaySound( int nIndex, bool bLoop, float fVolume )
	{
		m_AudioSource.clip = m_arrSound[nIndex];
		m_AudioSource.loop = bLoop;
		m_AudioSource.volume = fVolume;
		m_AudioSource.Play();
	}
};
