/// <summary>
/// Enumerates panel identifiers; members take implicit values from 0 in declaration order, so
/// inserting or reordering entries changes the numeric value of every later member.
/// </summary>
public enum PanelId
{
	StartPanel,
	InGamePanel,
	TapsPanel,
	BlackPanel,
	ShopPanel,
	SecondShopPanel,
	AvatarsPanel,
	EndGamePanel,
	EndMultiplayerGamePanel,
	NextLevelPanel,
	OptionsPanel,
	GrayPanel,
	MultiplayerPanel,
	LobbyPanel,
	LobbyListPanel,
	MessagePanel,
	MenuPanel,
	TitlePanel,
	EnvironmentPanel,
	MenuOptionsPanel,
	ExitPanel,
	WarmupPanel,
	OpponentPanel,
	RematchPanel,
    HelpPanel,
    WhitePanel,
	LocalMultiplayerBackButtonPanel,
	StatsPanel,
    AvatarPanel
}
