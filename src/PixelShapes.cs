using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Vector shapes by id, read from text assets: an "object:" line names a shape object, each
/// "shape:" line under it starts a shape, and the lines after set that shape's fields. Points are
/// x,y pairs in world units, separated by spaces; colours are Palette16 names.
/// </summary>
public class PixelShapes
{
	/// <summary>
	/// A polyline through points, or a circle of that radius around the first point when circle is
	/// above 0.
	/// </summary>
	public class Shape
	{
		public Vector3[] points = new Vector3[0];
		public Vector3[] pointsComputed = new Vector3[0];
		public Vector3 offset = Vector3.zero;
		public float scale = 1f;
		public float angle = 0f;
		public Color color = Color.white;
		public float circle = 0f;
	}

	/// <summary>
	/// Shapes drawn together, turning by rotate degrees a second; a color other than black
	/// overrides the shapes' own.
	/// </summary>
	public class ShapeObject
	{
		public List<Shape> shapes = new List<Shape>();
		public float rotate = 0f;
		public float angle = 0f;
		public Color color = Color.black;

		/// <summary>
		/// Copies the template's shapes, so that this object can change them alone.
		/// </summary>
		public void SetFromTemplate( ShapeObject template )
		{
			this.rotate = template.rotate;
			this.angle = template.angle;
			this.color = template.color;
			this.shapes.Clear();
			foreach ( Shape s in template.shapes )
			{
				Shape copy = new Shape();
				copy.points = (Vector3[])s.points.Clone();
				copy.pointsComputed = new Vector3[s.points.Length];
				copy.offset = s.offset;
				copy.scale = s.scale;
				copy.angle = s.angle;
				copy.color = s.color;
				copy.circle = s.circle;
				this.shapes.Add( copy );
			}
		}
	}

	static PixelShapes instance = null;
	public static PixelShapes Instance()
	{
		if ( instance == null )
		{
			instance = new PixelShapes();
		}
		return instance;
	}

	Dictionary<string, ShapeObject> shapeObjects = new Dictionary<string, ShapeObject>();

	/// <summary>
	/// Reads Resources/name; an id loaded again replaces the earlier one.
	/// </summary>
	public void LoadShapes( string name )
	{
		TextAsset asset = Resources.Load<TextAsset>( name );
		ShapeObject obj = null;
		Shape shape = null;
		foreach ( string fileLine in asset.text.Split( '\n' ) )
		{
			string line = fileLine.Trim();
			if ( line == string.Empty ) continue;

			string value = line.Substring( line.IndexOf( ':' ) + 1 ).Trim();
			if ( line.StartsWith( "object:" ) )
			{
				obj = new ShapeObject();
				this.shapeObjects[value] = obj;
			}
			if ( line.StartsWith( "rotate:" ) ) { obj.rotate = float.Parse( value, CultureInfo.InvariantCulture ); }
			if ( line.StartsWith( "shape:" ) )
			{
				shape = new Shape();
				obj.shapes.Add( shape );
			}
			if ( line.StartsWith( "color:" ) ) { shape.color = TextureDraw.Palette16.Instance.GetColor( value ); }
			if ( line.StartsWith( "scale:" ) ) { shape.scale = float.Parse( value, CultureInfo.InvariantCulture ); }
			if ( line.StartsWith( "angle:" ) ) { shape.angle = float.Parse( value, CultureInfo.InvariantCulture ); }
			if ( line.StartsWith( "circle:" ) ) { shape.circle = float.Parse( value, CultureInfo.InvariantCulture ); }
			if ( line.StartsWith( "offset:" ) ) { shape.offset = ParsePoint( value ); }
			if ( line.StartsWith( "points:" ) )
			{
				string[] pairs = value.Split( ' ', System.StringSplitOptions.RemoveEmptyEntries );
				shape.points = new Vector3[pairs.Length];
				for ( int i = 0; i < pairs.Length; i++ )
				{
					shape.points[i] = ParsePoint( pairs[i] );
				}
				shape.pointsComputed = new Vector3[pairs.Length];
			}
		}
	}

	static Vector3 ParsePoint( string pair )
	{
		string[] xy = pair.Split( ',' );
		return new Vector3( float.Parse( xy[0], CultureInfo.InvariantCulture ), float.Parse( xy[1], CultureInfo.InvariantCulture ), 0f );
	}

	/// <summary>
	/// The shared template of that id, or null when none is loaded.
	/// </summary>
	public ShapeObject GetShapeObject( string id )
	{
		ShapeObject obj = null;
		this.shapeObjects.TryGetValue( id, out obj );
		return obj;
	}
}
