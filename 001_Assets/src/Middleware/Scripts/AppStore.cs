// The store that sells the app (and runs its in-app purchases and ads).
public enum AppStore
{
	iTunes,
	GooglePlay,
	Amazon
}
