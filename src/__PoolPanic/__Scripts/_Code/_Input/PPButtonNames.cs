public enum PPButtonNames
{
	OK,
	Cancel
}
