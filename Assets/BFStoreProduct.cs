/*
 * Product data parsed from, and written back to, JSON under the Title, Description and Price keys.
 */
using UnityEngine;

public class BFStoreProduct
{
	public BFStoreProduct( string json )
	{
		var dic = new JSON( json );
		
		Title = dic.ToString( "Title" );
		Description = dic.ToString( "Description" );
		Price = dic.ToString( "Price" );
	}
	
	/// <summary>
	/// Neither the constructor nor Serialize touches ProductId, so callers must set it themselves.
	/// </summary>
	public string ProductId {
		get;
		set;
	}
	
	public string Title {
		get;
		set;
	}
	
	public string Description {
		get;
		set;
	}
	
	public string Price {
		get;
		set;
	}

	public string Serialize( )
	{
		var s = new JSON();
		s[ "Title" ] = Title;
		s[ "Description" ] = Description;
		s[ "Price" ] = Price;
		return s.serialized;
	}

	public override string ToString( )
	{
		return "Product: [" + Title + ", " + Description + ", " + Price + "]";
	}
}
