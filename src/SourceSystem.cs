/*
 * Defines the set of source systems, each pinned to an explicit integer value.
 */
namespace BodyshopPartner
{
	public enum SourceSystem
	{
		Mitchell = 0,
		Audatex = 1,
		CCC = 2
	}
}
