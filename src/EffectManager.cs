/*
 * Effects are labels that pop up for about a second. Each Play call sets the text, shows the label
 * and stamps Time.time, and Update hides any label stamped more than SHOW_TIME ago, so replaying
 * an effect restarts its second. Perfect and Great keep the text they already hold.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectManager : MonoBehaviour
{
	public	UILabel		m_ComboLabel;
	public	UILabel		m_PointLabel;
	public	UILabel		m_PerfectLabel;
	public	UILabel		m_GreatLabel;
	public	UILabel		m_AddPointLabel;

	private	const float	SHOW_TIME = 1.0f;

	private	Dictionary<UILabel, float>	m_dicShowTime = new Dictionary<UILabel, float>();

	public	void PlayComboObject( int nCombo )
	{
		Show( m_ComboLabel, nCombo + " Combo" );
	}

	public	void PlayPointObject( int nPoint )
	{
		Show( m_PointLabel, nPoint.ToString() );
	}

	public	void PlayAddPointObject( int nAdd )
	{
		Show( m_AddPointLabel, "+" + nAdd );
	}

	public	void PlayPerfectObject()
	{
		Show( m_PerfectLabel, m_PerfectLabel.text );
	}

	public	void PlayGreatObject()
	{
		Show( m_GreatLabel, m_GreatLabel.text );
	}

	private	void Show( UILabel label, string strText )
	{
		label.text = strText;
		label.gameObject.SetActive( true );
		m_dicShowTime[label] = Time.time;
	}

	// A shown effect hides again a second after it was shown.
	private void Update()
	{
		// The keys are copied so that Remove can run during the loop.
		foreach ( UILabel label in new List<UILabel>( m_dicShowTime.Keys ) ) {
			if ( Time.time > m_dicShowTime[label] + SHOW_TIME ) {
				label.gameObject.SetActive( false );
				m_dicShowTime.Remove( label );
			}
		}
	}
};
