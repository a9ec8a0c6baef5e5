/*
 * Rasterizes pixels, lines, circles, sampled curves, polygon outlines, filled polygons and flood
 * fills into a Unity Texture2D. Public Draw methods transform their points through the current
 * Context matrix and pass truncated integer coordinates to the private underscore helpers. Every
 * helper ends in _DrawPixel, which clips, applies opacity, the checkerboard sub-color, grayscale
 * and tint, then writes to bufferPixels or straight to the texture. Context state is pushed and
 * popped by Save and Restore. A frame starts with Begin, which resets Stats, and ends with End,
 * which copies the local buffer when enabled and calls Apply so the drawing becomes visible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TextureDraw {
    /// <summary>
    /// A 16-entry color table shared through Instance; the GetColor overloads resolve an index, a
    /// ColorName, a name string or a tagged Color to one of these entries.
    /// </summary>
    public class Palette16 {
        public static Palette16 Instance {
            get {
                // Created on first access; every later call, including the palette field of each
                // TextureDraw, gets the same object.
                if (_instance == null) {
                    _instance = new Palette16();
                }
                return _instance;
            }
        }
    
       /// <summary>
       /// Maps 0–255 channel integers to Unity's 0–1 floats, e.g. 255 becomes 1.0; the
       /// three-argument Color constructor sets alpha to 1.
       /// </summary>
       private static Color RGB(int r,int g,int b) {
            return new Color(r/255.0f, g/255.0f, b/255.0f);
        }
    
        /// <summary>
        /// Entry order matches the ColorName values and the named properties below, so index 5 is
        /// both ColorName.DarkGray and darkGray.
        /// </summary>
        public Color[] colors = new Color[16] {
            RGB(0,       0,      0),
            RGB(29,      43,     83 ),
            RGB(126,     37,     83 ),
            RGB(0,       135,    81 ),
            RGB(171,     82,     54 ),
            new Color(0.2f,    0.2f,   0.2f),
            RGB(194,     195,    199),
            RGB(255,     241,    232),                              
            RGB(255,     0,      77 ),
            RGB(255,     163,    0  ),
            RGB(255,     236,    39 ),
            RGB(0,        228,   54 ),
            RGB(41,      173,    255),
            RGB(131,     118,    156),
            RGB(255,     119,    168),
            RGB(255,     204,    170),
        };
    
    
        public Palette16() { }
        public enum ColorName {
            Black = 0,
            DarkBlue = 1,
            DarkPurple = 2,
            DarkGreen = 3,
            Brown = 4,
            DarkGray = 5,
            LightGray = 6,
            White = 7,
            Red = 8,
            Orange = 9,
            Yellow = 10,
            Green = 11,
            Blue = 12,
            Indigo = 13,
            Pink = 14,
            Peach = 15
        };
        public Color black { get { return colors[0]; } }
        public Color darkBlue { get { return colors[1]; } }
        public Color darkPurple { get { return colors[2]; } }
        public Color darkGreen { get { return colors[3]; } }
        public Color brown { get { return colors[4]; } }
        public Color darkGray { get { return colors[5]; } }
        public Color lightGray { get { return colors[6]; } }
        public Color white { get { return colors[7]; } }   
        public Color red { get { return colors[8]; } }
        public Color orange { get { return colors[9]; } }
        public Color yellow { get { return colors[10]; } }
        public Color green { get { return colors[11]; } }
        public Color blue { get { return colors[12]; } }
        public Color indigo { get { return colors[13]; } }
        public Color pink { get { return colors[14]; } }
        public Color peach { get { return colors[15]; } }
    
        /// <summary>
        /// An index of 16 or more returns Color.black instead of indexing past the array.
        /// </summary>
        public Color GetColor(int idx) {
            if (idx >= colors.Length)
                return Color.black;            
            return colors[idx];
        }
        /// <summary>
        /// A Color whose red channel is exactly -1 acts as a palette reference, with its green
        /// channel truncated to an index: new Color(-1, 3, 0) yields colors[3]. Any other Color is
        /// returned unchanged.
        /// </summary>
        public Color GetColor(Color clr) {
            if (clr[0] != -1f)
                return clr;
            return GetColor((int)(clr[1]));
        }
        public Color GetColor(ColorName n) {
                return colors[(int)n];
        }       
        /// <summary>
        /// Enum.Parse throws on null or unknown names; the catch turns that into colors[1], the
        /// DarkBlue entry. Numeric strings also parse: "12" gives Blue, while "99" parses but then
        /// overruns the array, and that exception is caught too.
        /// </summary>
        public Color GetColor(string s) {
            try {
                ColorName n = (ColorName) System.Enum.Parse(typeof(ColorName), s);
                return colors[(int)n];
            } catch { }
            return colors[1];
        }
    
        static Palette16 _instance = null;
    };
    
    /// <summary>
    /// Counters that _DrawPixel increments and Begin resets; an overdrawn pixel counts only while
    /// countOverDrawn is set and the pixel replaced differs from clearColor.
    /// </summary>
    public class Stats {
        public int pixelsDrawn;
        public int pixelsOverDrawn;    
        public bool countOverDrawn;
    
        public Stats() {
        }
    
        public void Reset() {
            pixelsDrawn = 0;
            pixelsOverDrawn = 0;
        }
    
        /// <summary>
        /// For example, 120 drawn and 7 overdrawn with counting on gives "Pixels: 120 Overdrawn:
        /// 7".
        /// </summary>
        public override string ToString() {
            string s = string.Empty;
            s += "Pixels: " + pixelsDrawn;
            if(countOverDrawn)
                s += " Overdrawn: " + pixelsOverDrawn;
            return s;
        }
    }
    
    /// <summary>
    /// Drawing state that Save copies onto the stack and Restore swaps back in. The matrix maps
    /// caller coordinates to pixels, and the two enable flags gate the blending steps in
    /// _DrawPixel.
    /// </summary>
    class Context {
        public Matrix4x4 matrix = Matrix4x4.identity;
        public Color color = Color.white;
        public float opacity = 1.0f;
        public bool enableOpacity = false;
        public Color subColor =  Color.white;
        public bool enableSubColor = false;
        
        public Context() {
        }
        /// <summary>
        /// Every field is a value type, so the copy is independent and later Translate or SetColor
        /// calls on the live context leave saved entries untouched.
        /// </summary>
        public Context(Context ctx) {
            matrix = ctx.matrix;
            color = ctx.color;
            opacity = ctx.opacity;
            enableOpacity = ctx.enableOpacity;
            subColor = ctx.subColor;
            enableSubColor = ctx.enableSubColor;
        }
        public Context(Matrix4x4 m, Color c) {
            matrix = m;
            color = c;
        }
    }
    
    /// <summary>
    /// Integer line stepper that walks x0 and y0 in place toward x1 and y1. Each Step moves one
    /// unit on the major axis, and one on the minor axis when the doubled error term fraction is
    /// non-negative.
    /// </summary>
    class Interpolate {  
        private int dy;
        private int dx;
        private int stepx;
        private int stepy;
        private float fraction;
        
        private int x0;
        private int y0;
        private int x1;
        private int y1;
        private Vector2 _v1 = new Vector2();
        private Vector2 _v2 = new Vector2();
        
        /// <summary>
        /// True when the line is wider than it is tall, making x the axis advanced on every step.
        /// </summary>
        private bool dxGdy = false;
        private float d =0; // length from point to point
    
        public Interpolate(int _x0, int _y0, int _x1, int _y1) {
            init(_x0,_y0,_x1,_y1);
        }
    
        public Interpolate(float _x0, float _y0, float _x1, float _y1) {
            init(_x0,_y0,_x1,_y1);
        }
        
        public int X { get { return x0; } }
        public int Y { get { return y0; } }
    
        /// <summary>
        /// Compares the distance still left from the current point with the full length d, e.g.
        /// length 10 with 4 left gives (10 - 4) / 10 = 0.6.
        /// </summary>
        public float P() {
            _v1.x = x0;
            _v1.y = y0;
            _v2.x = x1;
            _v2.y = y1;
            float f = Vector2.Distance(_v1,_v2);
            return (d - f) / d;
        }
    
        /// <summary>
        /// Float endpoints are truncated toward zero, so 2.9 becomes 2 and -0.5 becomes 0.
        /// </summary>
        public void init(float _x0, float _y0, float _x1, float _y1) {
            init((int)_x0,(int)_y0,(int)_x1,(int)_y1);
        }
    
        public void init(int _x0, int _y0, int _x1, int _y1) {
            x0 = _x0;
            y0 = _y0;
            x1 = _x1;
            y1 = _y1;
            _v1.x = x0;
            _v1.y = y0;
            _v2.x = x1;
            _v2.y = y1;
            d = Vector2.Distance(_v1,_v2);
            dy = (y1 - y0);
            dx = (x1 - x0);
    
            if(dy < 0) {
                dy = -dy;
                stepy = -1;
            } else {
                stepy = 1;
            }
            if(dx < 0) {
                dx = -dx;
                stepx = -1;
            } else {
                stepx = 1;
            }
            // Deltas are doubled so the starting error can subtract half the major delta without
            // fractions. From (0,0) to (5,2): dx = 10, dy = 4, x is major, fraction = 4 - 5 = -1.
            dy <<= 1;
            dx <<= 1;
            fraction = 0;
            dxGdy = dx > dy;
            if(dxGdy) {
                fraction = dy - (dx >> 1);
            } else {
                fraction = dx - (dy >> 1);
            }
        }
    
        /// <summary>
        /// The while body returns on its first pass, so each call moves one pixel at most. It
        /// reports false once the current point is within one unit of the end on the major axis.
        /// Tracing (0,0) to (5,2) visits (1,0), (2,1), (3,1) and (4,2), then returns false.
        /// </summary>
        public bool Step() {
            if(dxGdy) {
                while(Mathf.Abs(x0 - x1) > 1) {
                    if(fraction >= 0) {
                        y0 += stepy;
                        fraction -= dx;
                    }
                    x0 += stepx;
                    fraction += dy;
                    return true;
                }
            } else {
                while(Mathf.Abs(y0 -y1) > 1) {
                    if(fraction >= 0) {
                        x0 += stepx;
                        fraction -= dy;
                    }
                    y0 += stepy;
                    fraction += dx;
                    return true;
                }
            } 
            return false;
        }    
    }
    /// <summary>
    /// Per-pixel scratch record for the flood fill; visited stops a pixel from being tested twice
    /// during one Fill.
    /// </summary>
    class PixelFlag {
        public int z;
        public bool visited;
        public PixelFlag() { }
    }
    
    Texture2D texture; 
    /// <summary>
    /// When true, pixels go into bufferPixels and End uploads them with one SetPixels call. When
    /// false, each pixel goes through texture.SetPixel, and bufferPixels only holds the clear image
    /// that Clear copies in.
    /// </summary>
    bool enableLocalBuffer;
    Color[] bufferPixels;
    PixelFlag[] pixelFlags;
    Context context = new Context();
    Stack<Context> contextStack = new Stack<Context>();
    Vector3 workVector = Vector3.zero;
    Palette16 palette = Palette16.Instance;
    Stats stats = new Stats();
    public int width = 300;
    public int height = 300;
    public Color clearColor = Color.black;
    public Color tintColor = Color.red;
    public bool grayscaled = false;
    public bool tinted = false;
    /// <summary>
    /// A single stepper reused by every _DrawLine call instead of allocating one per line.
    /// </summary>
    Interpolate _lineItr = new Interpolate(0,0,0,0);
    
    public TextureDraw(int width, int height, bool localBuffer = false) {
        Setup(width,height,localBuffer);
    }
    
    public Texture2D Texture {
        get { return texture; }
    }
    
    public Palette16 Palette {
        get { return palette; }
    }
    
    public Stats Statistics {
        get { return stats; }
    }
    
    /// <summary>
    /// Reallocates the texture and both per-pixel arrays, which discards earlier drawing. RGB24 has
    /// no alpha channel, so opacity works by blending with the pixel already there. Point filtering
    /// keeps pixels hard-edged when the texture is scaled up.
    /// </summary>
    public void Setup(int width, int height, bool localBuffer = false) {
        this.enableLocalBuffer = localBuffer;
        this.width = width;
        this.height = height;
        this.texture = new Texture2D(width,height,TextureFormat.RGB24,false);
        texture.filterMode = FilterMode.Point;
        pixelFlags = new PixelFlag[width * height];
        bufferPixels = new Color[width * height];
        for(int i=0;i<(width*height);i++) {
            pixelFlags[i] = new PixelFlag();
            bufferPixels[i] = Color.black;
        }      
        SetClearColor(clearColor);
    }
    
    /// <summary>
    /// The one sink for every primitive; coordinates outside 0..width-1 and 0..height-1 are dropped
    /// silently.
    /// </summary>
    void _DrawPixel(int x, int y, Color color) {
        if(texture == null)
            return;
        if(x < 0 || y < 0)
            return;
        if(x >= width || y >= height)
            return;    
        Color c = color;
        // The existing pixel is read only when overdraw counting or opacity needs it.
        if(stats.countOverDrawn || context.enableOpacity) {
            Color o = _GetPixel(x,y);
            if(stats.countOverDrawn) {
                if(o != clearColor)
                    stats.pixelsOverDrawn++;
            }
            if(context.enableOpacity) {
                // With opacity 0.25 the result is 25% new color and 75% existing color.
                c = Color.Lerp(o,c,context.opacity);
            }
        }
        
        // Pixels where x and y differ in parity take subColor: (0,1) and (1,0) do, while (0,0) and
        // (1,1) keep c. This checkerboard replaces the color after blending, and grayscale still
        // applies to it afterwards.
        if(context.enableSubColor) {
            if(((((x % 2)==0)) && ((y % 2) != 0))
            || ((((y % 2)) == 0) && ((x % 2) != 0))) {
                c = context.subColor;
            }
        }
        
        // Tinting always converts to grayscale first, then moves 60% toward tintColor. Gray 0.5
        // with red tint gives (0.8, 0.2, 0.2).
        if(grayscaled || tinted) {
            float gs = c.grayscale;
            c = new Color(gs,gs,gs);
            if(tinted) {
                c = Color.Lerp(c,tintColor,0.6f);
            }
        }
        
        // The index x + y * width is row-major starting at row y = 0, matching the order SetPixels
        // reads in End.
        if(enableLocalBuffer)
            bufferPixels[x+y*width] = c;
        else
            texture.SetPixel(x,y,c);
        stats.pixelsDrawn++;
    }

    /// <summary>
    /// Returns early only when both endpoints lie off the same side; lines that are partly visible
    /// are walked in full and clipped pixel by pixel in _DrawPixel.
    /// </summary>
    void _DrawLine(int x0, int y0, int x1, int y1, Color color)  {
        if(x0 < 0 && x1 < 0)
            return;
        if(x0 >= width && x1 >= width)
            return;
        if(y0 < 0 && y1 < 0)
            return;
        if(y0 >= height && y1 >= height)
            return;
        _lineItr.init(x0,y0,x1,y1);
        _DrawPixel(_lineItr.X,_lineItr.Y,color);
        
        // The start pixel is drawn before this check, so a zero-length line still plots its single
        // point.
        if(x0 == x1 && y0 == y1)
            return;
        while(_lineItr.Step())   {
            _DrawPixel(_lineItr.X,_lineItr.Y,color);
        }
    }
    
    /// <summary>
    /// Midpoint circle that plots eight symmetric points per y. Only the center is range-checked
    /// here; rim pixels are clipped by _DrawPixel.
    /// </summary>
    void _DrawCircle(int cx, int cy, int r, Color color) {        
        if(cx < 0 || cy < 0)
            return;
        if(cx >= width || cy >= height)
            return;
        int x = r;
        int y = 0;
        float decisionOver2 = 0.25f - r;   // Decision criterion divided by 2 evaluated at x=r, y=0
        // The loop stops at the 45-degree point. For r = 5, max = ceil(3.54) = 4, and the plotted
        // first-octant offsets are (5,0), (5,1), (5,2), (4,3), (3,4).
        int max = (int)Mathf.Ceil(r/Mathf.Sqrt(2));
        for(y=0; y<=max; y++)  {
            // Consider octant 1
            _DrawPixel(cx + y, cy + x, color);
            _DrawPixel(cx + y, cy - x, color);
            _DrawPixel(cx - y, cy + x, color);
            _DrawPixel(cx - y, cy - x, color);
            _DrawPixel(cx + x, cy + y, color);
            _DrawPixel(cx - x, cy + y, color);
            _DrawPixel(cx + x, cy - y, color);
            _DrawPixel(cx - x, cy - y, color);
            decisionOver2 += 2*y + 1;   // Change in decision criterion for y -> y+1
            if(decisionOver2 > 0) {
                // The post-decrement means the adjustment uses the old x, and only then does x
                // drop by one.
                decisionOver2 += 2 - 2*x--;   // Change for y -> y+1, x -> x-1
            }
        }
    }
    
    /// <summary>
    /// Evaluates (1-t)²·p0 + 2(1-t)t·c + t²·p1, with p1 as the end point and c as the control; at t
    /// = 0.5 that is 0.25·p0 + 0.5·c + 0.25·p1.
    /// </summary>
    Vector2 quadraticBezier(Vector2 p0, Vector2 p1, Vector2 c, float t) {
        float tx = (1f - t)*(1f - t)*(p0.x) + (2f - 2*t)*t*(c.x)  +  (t * t)*(p1.x);
        float ty = (1f - t)*(1f - t)*(p0.y) + (2f - 2*t)*t*(c.y)  +  (t * t)*(p1.y);
        return new Vector2(tx,ty);
    }
    /// <summary>
    /// Samples 12 evenly spaced t values (0, 1/11, …, 1) and joins them with 11 lines drawn in
    /// context.color, which the public callers pass as color anyway.
    /// </summary>
    void _DrawCurve(int x0, int y0, int x1, int y1, int x2, int y2, Color color) {
        Vector2 p0 = new Vector2(x0,y0);
        Vector2 p1 = new Vector2(x1,y1);
        Vector2 c = new Vector2(x2,y2);
        int segments = 12;
        Vector2 prev = Vector2.zero;
        for(int i=0;i<segments;i++) {
            float inc = ((float)i)/(segments-1);
            Vector2 t = quadraticBezier(p0,p1,c,Mathf.Lerp(0f,1f,inc));
            if(i > 0) {
                _DrawLine((int)prev.x,(int)prev.y,(int)t.x,(int)t.y,context.color);
            }
            prev = t;
        }    
    }
    /// <summary>
    /// The control point slides linearly from c0 to c1, so sample i uses control Lerp(c0, c1, i/11)
    /// rather than one fixed control.
    /// </summary>
    void _DrawCurve(int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3, Color color) {
        Vector2 p0 = new Vector2(x0,y0);
        Vector2 p1 = new Vector2(x1,y1);
        Vector2 c0 = new Vector2(x2,y2);
        Vector2 c1 = new Vector2(x3,y3);
        int segments = 12;
        Vector2 prev = Vector2.zero;
        for(int i=0;i<segments;i++) {
            float inc = ((float)i)/(segments-1);
            Vector2 c = Vector2.Lerp(c0,c1,inc);
            Vector2 t = quadraticBezier(p0,p1,c,Mathf.Lerp(0f,1f,inc));
            if(i > 0) {
                _DrawLine((int)prev.x,(int)prev.y,(int)t.x,(int)t.y,context.color);
            }
            prev = t;
        }    
    }
        
    /// <summary>
    /// In local-buffer mode this fills bufferPixels with clearColor, which shows after End. In
    /// direct mode it copies the clear image prepared by SetClearColor into the texture, which
    /// still needs End's Apply.
    /// </summary>
    public void Clear() {
        if (enableLocalBuffer) {
            for(int i=0;i<(width*height);i++) {
                bufferPixels[i] = clearColor;
            }
        } else {
            texture.SetPixels(bufferPixels);
        }
    }
    
    /// <summary>
    /// clearColor is also the color that flood fill and overdraw counting treat as empty. Direct
    /// mode refreshes the clear image here, while local-buffer mode reads clearColor at Clear time.
    /// </summary>
    public void SetClearColor(Color c) {
        clearColor = c;
        if(!enableLocalBuffer) {
            for(int i=0;i<(width * height);i++) {
                bufferPixels[i] = clearColor;
            }
        }
    }
    
    public void Begin() {
        stats.Reset();
    }
    
    /// <summary>
    /// Apply(false) uploads the pixels without rebuilding mipmaps; Setup created the texture
    /// without any.
    /// </summary>
    public void End() {
        if (enableLocalBuffer) {
            texture.SetPixels(bufferPixels);
        }
        texture.Apply(false);
    }
    
    /// <summary>
    /// Restore pops the newest saved state, and Stack.Pop throws if Restore runs without a matching
    /// Save.
    /// </summary>
    public void Save() {
        contextStack.Push(new Context(context));
    }
    
    public void Restore() {
        context = contextStack.Pop();
    }
    
    public void SetColor(Color c) {
        context.color = c;
    }
    
    public void SetSubColor(Color c) {
        context.subColor = c;
        context.enableSubColor = true;
    }
    
    public void EnableSubColor(bool enable) {
        context.enableSubColor = enable;
    }
    
    /// <summary>
    /// Input is clamped, so 1.5 becomes 1. Opacity at exactly 1 turns blending off, which skips
    /// reading existing pixels.
    /// </summary>
    public void SetOpacity(float o) {
        context.opacity = Mathf.Clamp(o, 0f, 1f);
        context.enableOpacity = !(context.opacity == 1.0f);
    }
    
    public void EnableOpacity(bool enable) {
        context.enableOpacity = enable;
    }
    
    /// <summary>
    /// Each transform is post-multiplied, so it applies to points before the earlier transforms.
    /// After Translate(10,0) then Scale(2), the point (1,0) scales to (2,0) and lands at (12,0);
    /// angles are degrees about z.
    /// </summary>
    public void Rotate(float angle) {
        context.matrix = context.matrix * Matrix4x4.Rotate(Quaternion.Euler(0,0,angle));
    }
    
    public void Translate(int x, int y) {
        context.matrix = context.matrix * Matrix4x4.Translate(new Vector3(x,y,0));
    }
    
    public void Scale(float s) {
        context.matrix = context.matrix * Matrix4x4.Scale(new Vector3(s,s,1));
    }
    
    public void DrawPixel(int x, int y, Color color) {
        SetColor(color);
        DrawPixel(x,y);
    }
    /// <summary>
    /// The transformed point is truncated toward zero, so -0.5 lands on column 0 rather than being
    /// clipped.
    /// </summary>
    public void DrawPixel(int x, int y) {
        workVector.x = x;
        workVector.y = y;
        workVector.z = 0;
        Vector3 v = context.matrix.MultiplyPoint(workVector);
        _DrawPixel((int)v.x,(int)v.y,context.color);
    }
    
    public void DrawLine(int x0, int y0, int x1, int y1, Color color) {
        SetColor(color);
        DrawLine(x0,y0,x1,y1);
    }
    public void DrawLine(int x0, int y0, int x1, int y1) {
        workVector.x = x0;
        workVector.y = y0;
        Vector3 v0 =context.matrix.MultiplyPoint(workVector);
        workVector.x = x1;
        workVector.y = y1;
        Vector3 v1 = context.matrix.MultiplyPoint(workVector);
        _DrawLine((int)v0.x,(int)v0.y,(int)v1.x,(int)v1.y,context.color);
    }
    
    public void DrawCircle(int x, int y, int r, Color color) {
        SetColor(color);
        DrawCircle(x,y,r);
    }
    /// <summary>
    /// The radius is scaled by the matrix's x scale only, e.g. r = 5 after Scale(2) draws r = 10.
    /// </summary>
    public void DrawCircle(int x, int y, int r) {    
        workVector.x = x;
        workVector.y = y;
        Vector3 v = context.matrix.MultiplyPoint(workVector);
        float sx = r * context.matrix.lossyScale.x;
        _DrawCircle((int)v.x,(int)v.y,(int)sx,context.color);
    }
    /// <summary>
    /// The outline is drawn first so the flood fill, seeded at the same transformed center, stops
    /// at it; only pixels still equal to clearColor get filled.
    /// </summary>
    public void DrawCircleFilled(int x, int y, int r) {
        DrawCircle(x,y,r);
        Fill(x,y);
    }
    public void DrawCurve(int x0, int y0, int x1, int y1, int x2, int y2,  Color color) {
        SetColor(color);
        DrawCurve(x0,y0,x1,y1,x2,y2);
    }
    public void DrawCurve(int x0, int y0, int x1, int y1, int x2, int y2) {
        workVector.x = x0;
        workVector.y = y0;
        Vector3 v0  = context.matrix.MultiplyPoint(workVector);
        workVector.x = x1;
        workVector.y = y1;
        Vector3 v1  = context.matrix.MultiplyPoint(workVector);
        workVector.x = x2;
        workVector.y = y2;
        Vector3 v2  = context.matrix.MultiplyPoint(workVector);
        _DrawCurve((int)v0.x,(int)v0.y,(int)v1.x,(int)v1.y,(int)v2.x,(int)v2.y,context.color);
    }
    public void DrawCurve(int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3, Color color) {
        SetColor(color);
        DrawCurve(x0,y0,x1,y1,x2,y2,x3,y3);
    }
    public void DrawCurve(int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3) {
        workVector.x = x0;
        workVector.y = y0;
        Vector3 v0  = context.matrix.MultiplyPoint(workVector);
        workVector.x = x1;
        workVector.y = y1;
        Vector3 v1  = context.matrix.MultiplyPoint(workVector);
        workVector.x = x2;
        workVector.y = y2;
        Vector3 v2  = context.matrix.MultiplyPoint(workVector);
        workVector.x = x3;
        workVector.y = y3;
        Vector3 v3  = context.matrix.MultiplyPoint(workVector);
        _DrawCurve((int)v0.x,(int)v0.y,(int)v1.x,(int)v1.y,(int)v2.x,(int)v2.y,(int)v3.x,(int)v3.y,context.color);
    }

    /// <summary>
    /// Shared scratch of five corners where the last repeats the first, because DrawPolygon joins
    /// consecutive points and does not link the last point back to the first.
    /// </summary>
    Vector2[] pointsRect = new Vector2[5];
    public void DrawRect(int x,int y,int w, int h) {
        
        pointsRect[0].x = x;
        pointsRect[0].y = y;
        pointsRect[1].x = x + w;
        pointsRect[1].y = y;
        pointsRect[2].x = x + w;
        pointsRect[2].y = y + h;
        pointsRect[3].x = x;
        pointsRect[3].y = y + h;
        pointsRect[4].x = x;
        pointsRect[4].y = y;
        DrawPolygon(pointsRect);
    }
    public void DrawRectFilled(int x, int y, int w, int h) {
        pointsRect[0].x = x;
        pointsRect[0].y = y;
        pointsRect[1].x = x + w;
        pointsRect[1].y = y;
        pointsRect[2].x = x + w;
        pointsRect[2].y = y + h;
        pointsRect[3].x = x;
        pointsRect[3].y = y + h;
        pointsRect[4].x = x;
        pointsRect[4].y = y;
        DrawPolygonFilled(pointsRect);
    }

    /// <summary>
    /// One point draws a pixel and two draw a line, both through the transforming public methods.
    /// Three or more are joined in order as an open chain.
    /// </summary>
    public void DrawPolygon(Vector2[] points) {
        int l = points.Length;
        if(l < 3) {
            if(l == 1) {
                DrawPixel((int)points[0].x,(int)points[0].y);
            }
            if(l == 2) {
                DrawLine((int)points[0].x,(int)points[0].y,
                        (int)points[1].x,(int)points[1].y);
            }
            return;
        }
        Vector3 v0 = Vector3.zero;
        for(int i=0;i<l;i++) {
            workVector.x = points[i].x;
            workVector.y = points[i].y;
            Vector3 v1 = context.matrix.MultiplyPoint(workVector);
            if(i == 0) {
                v0 = v1;
            } else {            
                _DrawLine((int)v0.x,(int)v0.y,(int)v1.x,(int)v1.y,context.color);
                v0 = v1;
            }    
        }
    }

    /// <summary>
    /// Scratch for transformed vertices; a filled polygon uses at most 32 vertices and ignores the
    /// rest.
    /// </summary>
    Vector2[] points = new Vector2[32];
    Interpolate _itrLeft = new Interpolate(0,0,0,0);
    Interpolate _itrRight = new Interpolate(0,0,0,0);
    
    /// <summary>
    /// Scanline fill starting from the vertex with the largest y. Two steppers walk down the edge
    /// chains, the left by decreasing index and the right by increasing index. Whenever both
    /// steppers sit on the same row, a horizontal span is drawn between them.
    /// </summary>
    public void DrawPolygonFilled(Vector2[] _points) {
        int len = _points.Length;
        if(len < 3)
            return;
        if(len > points.Length)
            len = points.Length;
        int topIndex = -1;
        Vector3 top = Vector3.zero; // highest point in polygon
        for(int i=0;i<len;i++) {
            points[i] = _points[i];
            workVector.x = points[i].x;
            workVector.y = points[i].y;
            Vector2 v = context.matrix.MultiplyPoint(workVector);          
            points[i] = v;
            // topIndex == -1 makes the first point the initial top. Later points must have a
            // strictly greater y, so on a tie the earliest index wins.
            if(topIndex == -1 || v.y > top.y) {
                top = v;
                topIndex = i;
            }
        }
        // A flag set to true means that side's stepper has finished its edge and must be
        // re-initialized on the next edge of its chain.
        bool findLeft = true;
        bool findRight = true;
        int idxl = topIndex;
        int idxr = topIndex;
        int limit = width + height;
        for(;;) {
            if(findLeft) {
                int next = (idxl - 1 + len) % len;
                _itrLeft.init(points[idxl].x,points[idxl].y,points[next].x,points[next].y);
                findLeft = false;
            }
            if(findRight) {
                int next = (idxr + 1) % len;
                _itrRight.init(points[idxr].x,points[idxr].y,points[next].x,points[next].y);
                findRight = false;
            }
            // When the rows match the span is drawn, unless both steppers sit on the same pixel,
            // and then both steppers advance.
            if(_itrLeft.Y == _itrRight.Y) {
                if((_itrLeft.X == _itrRight.X) && (_itrLeft.Y == _itrRight.Y)) {
                    
                } else {     
                    _DrawLine(_itrLeft.X,_itrLeft.Y,_itrRight.X,_itrRight.Y,context.color);
                }
                findLeft = !_itrLeft.Step(); 
                findRight = !_itrRight.Step();
            }
            else if(_itrLeft.Y > _itrRight.Y) {                
                findLeft = !_itrLeft.Step();
            } else {
                findRight = !_itrRight.Step();
            }
            // The walk ends when the two chains reach the same vertex, meaning the bottom of the
            // polygon.
            if(findLeft) {
                idxl--;
                idxl = (idxl + len)%len;
                if(idxr == idxl)
                    break;
            }
            if(findRight) {
                idxr++;
                idxr %= len;
                if(idxr == idxl)
                    break;
            }
            // A cap of width + height iterations bounds the loop if the chains never meet.
            if(limit-- == 0)
                break;
        }
    }
    
    /// <summary>
    /// No bounds check here; _DrawPixel and _FillPixel clip before calling.
    /// </summary>
    Color _GetPixel(int x, int y) {
        if (enableLocalBuffer)
            return bufferPixels[x+y*width];
        return texture.GetPixel(x,y);
    }
    
    /// <summary>
    /// Succeeds only for an in-range, unvisited pixel that still equals clearColor, which it then
    /// paints.
    /// </summary>
    bool _FillPixel(int x, int y, Color color) {
        if(x < 0 || y < 0)
            return false;
        if(x >= width || y >= height)
            return false;

        if(pixelFlags[x + y * width].visited)
            return false;            
        // The pixel is marked visited before the color test, so boundary pixels are read only once
        // per fill.
        pixelFlags[x + y*width].visited = true;
        Color src = _GetPixel(x,y);
        if(src != clearColor)
            return false;
        _DrawPixel(x,y,color);
        return true;
    }
    
    /// <summary>
    /// Breadth-first flood fill. All visited flags are cleared first, so each call costs at least
    /// width * height. Each pixel that gets painted queues its four neighbours, and the visited
    /// flags stop repeats.
    /// </summary>
    void _Fill(int x, int y, Color color) {
        for(int i=0;i<(width*height);i++) {
            pixelFlags[i].visited = false;
        }
        List<Vector2> queue = new List<Vector2>();
        queue.Add(new Vector2(x,y));
        while(queue.Count > 0){
            Vector2 top = queue[0];
            queue.RemoveAt(0);
            if(_FillPixel((int)top.x,(int)top.y,color)) {
                queue.Add(new Vector2(top.x - 1,top.y));
                queue.Add(new Vector2(top.x + 1,top.y));
                queue.Add(new Vector2(top.x,top.y - 1));
                queue.Add(new Vector2(top.x,top.y + 1));
            }
        }
    }
    
    /// <summary>
    /// The seed point goes through the matrix like any other drawn point, and the fill uses
    /// context.color.
    /// </summary>
    public void Fill(int x, int y) {
        workVector.x = x;
        workVector.y = y;
        Vector3 v = context.matrix.MultiplyPoint(workVector);
        _Fill((int)v.x,(int)v.y,context.color);
    }    
}
