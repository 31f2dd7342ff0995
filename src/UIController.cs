/*
 * Shows the menu and help panels; any call to ShowMainMenu hides the help panel.
 */
using UnityEngine;

public class UIController : MonoBehaviour
{
	public	GameObject	m_MainMenuPanel;
	public	GameObject	m_HowPanel;

	public	void ShowMainMenu( bool bShow )
	{
		m_MainMenuPanel.SetActive( bShow );
		m_HowPanel.SetActive( false );
	}

	public	void ShowHowPanel( bool bShow )
	{
		m_HowPanel.SetActive( bShow );
	}
};
