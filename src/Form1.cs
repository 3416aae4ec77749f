/*
 * Drives one or two full-screen Direct3D views of a textured world model. In each view the viewer
 * travels automatically along a closed loop of twelve corners, with banner signs placed along the
 * way. Main creates the form, sets up the devices and effects, then renders from the idle handler.
 * Each frame reloads missing resources, advances both viewers with updatePosAndRot, animates the
 * bend control points of some projection types, rotates the light directions by each viewer's
 * heading and calls draw per screen. Screen one follows the corners forwards and screen two
 * backwards, sharing one random speed timer. Keys and clicks pick a projection type through
 * changeProjection, which sets eye height, view pitch and technique and copies a row of the bends
 * table into the control points that loadEffectWithBendPoints hands to the effect.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Device = Microsoft.DirectX.Direct3D.Device;
using DeviceType = Microsoft.DirectX.Direct3D.DeviceType;
using Effect = Microsoft.DirectX.Direct3D.Effect;
using Manager = Microsoft.DirectX.Direct3D.Manager;
using Microsoft.DirectX.DirectInput;
using System.Drawing;
using System.Reflection;    // this is needed to load the effect file from a resource
namespace EvolveProjection
{
	/// <summary>
	/// To compile on a different machine:
	/// - it *should* compile just with csc.
	/// - it *probably* does not suffice to copy the required 
	///   DirectX dll's to the project directory.
	///   Instead, need to install the DirectX 9 runtime on Evolve
	///   The installation package for this is on the msdev drive under /DirectX9Runtime
	///   or can be downloaded from http://www.microsoft.com/downloads/details.aspx?FamilyID=2da43d38-db71-4c1b-bc6a-9b6652cd92a3&DisplayLang=en
	/// - The target platform should be x86, not Any CPU.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Base eye height; the start positions sit 6 below it at 9, and each projection type sets
		/// its eye height relative to this value.
		/// </summary>
		static float defaultheight = 15.0f;
		/// <summary>
		/// Default downward pitch, in radians, of the view matrices; also the fixed pitch used when
		/// drawing the sky.
		/// </summary>
		static float defaultviewrot = 0.2f;
		/// <summary>
		/// Scene models per device, loaded lazily in renderFrame; world2 is built from world1, so
		/// world1 must load first.
		/// </summary>
		private static Model world1 = null;
		private static Model world2 = null;
		
		/// <summary>
		/// Both viewers start at the first corner, (0,0) in the X/Z plane; updatePosAndRot steers
		/// only X and Z, while Y comes from the projection type or the E/C keys.
		/// </summary>
		private static Vector3 pos1 = new Vector3(0,Form1.defaultheight-6.0f,0),pos2 = new Vector3(0,Form1.defaultheight-6.0f,0);
		/// <summary>
		/// Headings and bank angles in radians. The start headings equal what the corner
		/// interpolation yields at corner 0: -π/2 for screen one heading to corner 1, and -π for
		/// screen two heading backwards to corner 11.
		/// </summary>
		private static float rot1=-(float)(Math.PI/2.0),rot2=-(float)Math.PI,bank1 = 0,bank2 = 0; 
		/// <summary>
		/// View matrices carry only pitch; position, heading and bank are folded into each world
		/// matrix in draw.
		/// </summary>
		private static Matrix viewMatrix1=Matrix.RotationX(defaultviewrot); 
		private static Matrix viewMatrix2=Matrix.RotationX(defaultviewrot);
		/// <summary>
		/// Index 0 holds the metal frame texture drawn on every sign, 1 to 10 the banner pictures;
		/// there is one array per device because textures are created on a specific device.
		/// </summary>
		private Microsoft.DirectX.Direct3D.Texture[] signs1 = new Microsoft.DirectX.Direct3D.Texture[11], signs2 = new Microsoft.DirectX.Direct3D.Texture[11];
		private const int numFrames = 400;	// set this to define how many frames are used to capture stuff for temporal screens
        private const bool showFPS = false;
		/// <summary>
		/// While set, renderFrame clears both screens to black instead of drawing, until more than
		/// 200 ms of frame time have passed.
		/// </summary>
		private static bool changeFlag = false;
		/// <summary>
		/// Enables the automatic path for screen one; every manual movement key clears it and
		/// nothing in this class sets it back, while screen two keeps moving regardless.
		/// </summary>
		private static bool moving = true;
		/// <summary>
		/// Set by the P key; the next drawn frame writes a run of screenshots and then clears it.
		/// </summary>
		private static bool captureFlag = false;
		/// <summary>
		/// Number of finished capture runs, used as the first number in screenshot file names so
		/// runs do not overwrite each other.
		/// </summary>
		private static int captureCounter = 0;
		/// <summary>
		/// Cleared by InitializeGraphics when only one adapter exists; every second-screen step
		/// checks it.
		/// </summary>
		private bool useDevice2 = true;
		
		/// <summary>
		/// maxbend is both the number of rows in the bends table and the number of control points
		/// per row. maxProjType is the exclusive upper bound of the random pick for screen two, so
		/// a click never gives it type 15.
		/// </summary>
		private const int maxbend = 12,maxProjType = 15;
		/// <summary>
		/// Current projection type per screen, 0 to 15: types 0 to 3 are handled by their own cases
		/// in changeProjection, types 4 to 15 select bend row type minus 4.
		/// </summary>
		private static int projType1 = 0,projType2 = 0;
		
		/// <summary>
		/// Ambient light colour as RGBA, passed to both effects every frame.
		/// </summary>
		private float[] lightambient = {0.3f,0.3f,0.3f,0.3f};

		/// <summary>
		/// Number of corners in the closed path; stage indices wrap with this count.
		/// </summary>
		const int numStages = 12;
		private Vector2[] cornerPos = new Vector2[numStages];
		/// <summary>
		/// Quarter-turn headings used in cornerRot and as the rotation for signs that are turned.
		/// </summary>
		const float turnLeft = (float)(Math.PI/2.0), turnRight = -(float)(Math.PI/2.0);
		/// <summary>
		/// Heading at each corner; updatePosAndRot blends between two neighbouring entries as a
		/// viewer nears a corner.
		/// </summary>
		private float[] cornerRot = new float[numStages];
		// accel is the amount that the speed can change each millisecond
		const float accel = 0.00005f;

		/// <summary>
		/// Device 1 drives adapter 0 and device 2 adapter 1; both are full screen on this form's
		/// window handle.
		/// </summary>
		static Microsoft.DirectX.Direct3D.Device device1,device2;
		private Microsoft.DirectX.Direct3D.Caps caps1,caps2;
		private Microsoft.DirectX.Direct3D.PresentParameters pp1,pp2;
		private Microsoft.DirectX.Direct3D.CreateFlags flags1,flags2;
		private Microsoft.DirectX.Direct3D.DisplayMode displaymode1,displaymode2;
		
		/// <summary>
		/// One effect per device, each compiled from the same embedded effect resource;
		/// changeProjection and loadEffectWithBendPoints switch its technique.
		/// </summary>
		static Effect effect1,effect2;

		private Model sky1,sky2;
		private Microsoft.DirectX.Direct3D.Material bannermat;
		/// <summary>
		/// Narrow and wide sign meshes per device; the second-device copies are cloned from the
		/// first.
		/// </summary>
		private Mesh bannern1,bannern2,bannerw1,bannerw2;
		private VertexBuffer vb1,vb2;
		/// <summary>
		/// Live control points per screen: twelve two-float arrays copied from a bends row and
		/// then, for types 2 and 3, shifted every frame in renderFrame.
		/// </summary>
		private static float[][] bendpoints1 = null, bendpoints2 = null;
		private Random r = new Random();

		/// <summary>
		/// Row of bends currently copied into each screen's control points; -1 until changeBend
		/// first receives a valid index.
		/// </summary>
		private static int currentbend1 = -1, currentbend2 = -1;
		/// <summary>
		/// maxbend rows of 24 floats, read as twelve (x, y) pairs; pair i lands in bendpoints[i].
		/// The constructor fills it.
		/// </summary>
		private static float[,] bends;

		private static float[] bendposheight;	// give opt height for view in bend 
		private static float[] bendviewrot;	// give opt view rot for bend 

		// These are the amount that the triggers stick out
		private static bool trigger1 = false,trigger2 = false;
		/// <summary>
		/// Each triggercount steps once per frame towards a limit and its trigger flag reverses
		/// direction there; triggerlevel sets those limits, ±400 for type 2.
		/// </summary>
		private static int triggercount1 = 0,triggercount2 = 0,triggerlevel = 400;

		// 0.05 i found a good speed or 0.052 versus 0.07,0.042
		private static float speed1 = 0.05f, speed2 = 0.05f,tspeed1 = speed1,tspeed2 = speed2;
		/// <summary>
		/// Speed, in units per millisecond, that the viewers ease towards near each corner;
		/// tspeed1/tspeed2 are the speeds actually applied, and speed1/speed2 are the randomly
		/// chosen targets they drift to.
		/// </summary>
		private float cornerspeed = 0.02f;
		/// <summary>
		/// Three light directions as nine floats and diffuse colours as twelve floats in three RGBA
		/// groups, both set in InitializeGraphics.
		/// </summary>
		private float[] pLightDir, pLightDiffuse;
		/// <summary>
		/// Projection matrix used by both screens; dxLoaded overwrites it for each device it sets
		/// up.
		/// </summary>
		private Matrix projMatrix;
		/// <summary>
		/// Started on the first rendered frame; since lastTime begins at 0, the first delta is the
		/// time since then.
		/// </summary>
		private Stopwatch sw;
		private float lastTime;
		/// <summary>
		/// fps counts frames per 100 ms: sumDelta accumulates elapsed time in units of 100 ms, and
		/// the frame count is divided by it once it passes 1.25.
		/// </summary>
		private float fps;
		private float sumDelta;
		private float frameCount;
		private Microsoft.DirectX.Direct3D.Font text;

		Microsoft.DirectX.DirectInput.Device mouse;
		
		/// <summary>
		/// Milliseconds spent so far in the black change-over phase.
		/// </summary>
		private float timeCount;
		
		/// <summary>
		/// Index of the last corner reached: stage climbs from 0 upwards for screen one, and stage2
		/// counts downwards for screen two.
		/// </summary>
		private int stage = 0,stage2 = 0;
		/// <summary>
		/// Interval in ms between random target speed changes, and the time accumulated towards it;
		/// the first change comes after 6000 ms.
		/// </summary>
		int changetime = 6000;float speedchangetime;
				
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Builds the form and devices, then renders whenever the message queue is empty; if
		/// Direct3D setup fails, a message is shown and the program ends.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Form1 frm = new Form1();
			if (!frm.InitializeGraphics()) 
			{
				MessageBox.Show("Could not initialize Direct3D.");
				return;
			}
			frm.Show();
			// Idle fires when the queue empties; OnApplicationIdle then renders until a new
			// message arrives, so frames run as fast as the devices present.
			Application.Idle += new EventHandler(frm.OnApplicationIdle);
			Application.Run(frm);
		}

		/// <summary>
		/// Fills the bend table with its camera settings, allocates the control point arrays,
		/// acquires the mouse and lays out the corners of the path.
		/// </summary>
		public Form1()
		{
			InitializeComponent();
			
			// Each row lists x then y for twelve points. In row 0 the first four points are (±10,
			// ±10), the next four (±1000, ±1000) and the last four (±1990, ±1990);
			// loadEffectWithBendPoints passes them as three sets of four.
			bends = new float[maxbend,24];

			bendposheight = new float[maxbend];
			bendviewrot = new float[maxbend];

			/* The order of the bends is: 
			 * 0: uniform bend 0 (= projection prototype 4)
			 * 1: uniform bend 1 (= projection prototype 5)
			 * 2: uniform bend 2 (= projection prototype 6)
			 * 3: uniform tilt up
			 * 4: uniform kinky bend
			 * 5: expanded initial (leftmost) sign
			 * 6: uniform infinite
			 * 7: tilt down
			 * 8-11: arrows
			 */
			bends[0,0] = -10; bends[0,1] = 10; bends[0,2] = 10; bends[0,3] = 10; bends[0,4] = -10; bends[0,5] = -10; bends[0,6] = 10; bends[0,7] = -10;
			bends[0,8] = -1000; bends[0,9] = 1000; bends[0,10] = 1000; bends[0,11] = 1000; bends[0,12] = -1000; bends[0,13] = -1000; bends[0,14] = 1000; bends[0,15] = -1000;
			bends[0,16] = -1990.0f; bends[0,17] = 1990.0f; bends[0,18] = 1990.0f; bends[0,19] = 1990.0f; bends[0,20] = -1990.0f; bends[0,21] = -1990.0f; bends[0,22] = 1990.0f; bends[0,23] = -1990.0f;
			// bendposheight and bendviewrot hold the eye height and view pitch that
			// changeProjection applies together with the row.
			bendposheight[0] = defaultheight+18.0f; bendviewrot[0] = 0.1f;//for 0

			bends[1,0] = -40; bends[1,1] = 0; bends[1,2] = 40; bends[1,3] = 0; bends[1,4] = -40; bends[1,5] = 0; bends[1,6] = 40; bends[1,7] = 0;
			bends[1,8] = -600; bends[1,9] = 300; bends[1,10] = 600; bends[1,11] = 300; bends[1,12] = -600; bends[1,13] = -300; bends[1,14] = 600; bends[1,15] = -300;
			bends[1,16] = -2000.0f; bends[1,17] = 2000.0f; bends[1,18] = 2000.0f; bends[1,19] = 2000.0f; bends[1,20] = -2000.0f; bends[1,21] = -2000.0f; bends[1,22] = 2000.0f; bends[1,23] = -2000.0f;
			bendposheight[1] = defaultheight-3.5f; bendviewrot[1] = defaultviewrot;

			bends[2,0] = 5; bends[2,1] = 10; bends[2,2] = 5; bends[2,3] = 10; bends[2,4] = 5; bends[2,5] = -10; bends[2,6] = 5; bends[2,7] = -10;
			bends[2,8] = -50; bends[2,9] = 500; bends[2,10] = 100; bends[2,11] = 500; bends[2,12] = -50; bends[2,13] = -500; bends[2,14] = 100; bends[2,15] = -500;
			bends[2,16] = -3000.0f; bends[2,17] = 3000.0f; bends[2,18] = 3000.0f; bends[2,19] = 3000.0f; bends[2,20] = -3000.0f; bends[2,21] = -3000.0f; bends[2,22] = 3000.0f; bends[2,23] = -3000.0f;
			bendposheight[2] = defaultheight+7.0f; bendviewrot[2] = defaultviewrot;
			
			bends[3,0] = -10; bends[3,1] = 10; bends[3,2] = 10; bends[3,3] = 10; bends[3,4] = -10; bends[3,5] = -10; bends[3,6] = 10; bends[3,7] = -10;
			bends[3,8] = -500; bends[3,9] = 500; bends[3,10] = 500; bends[3,11] = 500; bends[3,12] = -500; bends[3,13] = -500; bends[3,14] = 500; bends[3,15] = -500;
			bends[3,16] = 990.0f; bends[3,17] = 990.0f; bends[3,18] = 990.0f; bends[3,19] = -990.0f; bends[3,20] = -990.0f; bends[3,21] = 990.0f; bends[3,22] = -990.0f; bends[3,23] = -990.0f;
			bendposheight[3] = defaultheight+10.0f; bendviewrot[3] = defaultviewrot;

			bends[4,0] = -20; bends[4,1] = 10; bends[4,2] = 20; bends[4,3] = 10; bends[4,4] = -10; bends[4,5] = -10; bends[4,6] = 10; bends[4,7] = -10;
			bends[4,8] = -1000; bends[4,9] = 500; bends[4,10] = 1000; bends[4,11] = 500; bends[4,12] = -500; bends[4,13] = -500; bends[4,14] = 500; bends[4,15] = -500;
			bends[4,16] = -3500.0f; bends[4,17] = 1990.0f; bends[4,18] = 3500.0f; bends[4,19] = 1990.0f; bends[4,20] = -1990.0f; bends[4,21] = -1990.0f; bends[4,22] = 1990.0f; bends[4,23] = -1990.0f;
			bendposheight[4] = defaultheight+11.0f; bendviewrot[4] = 0;

			bends[5,0] = -12; bends[5,1] = 15; bends[5,2] = 12; bends[5,3] = 15; bends[5,4] = -15; bends[5,5] = -15; bends[5,6] = 15; bends[5,7] = -15;
			bends[5,8] = -200; bends[5,9] = 500; bends[5,10] = 200; bends[5,11] = 500; bends[5,12] = -500; bends[5,13] = -500; bends[5,14] = 500; bends[5,15] = -500;
			bends[5,16] = -1050.0f; bends[5,17] = 1990.0f; bends[5,18] = 1050.0f; bends[5,19] = 1990.0f; bends[5,20] = -1990.0f; bends[5,21] = -1990.0f; bends[5,22] = 1990.0f; bends[5,23] = -1990.0f;
			bendposheight[5] = defaultheight+15.0f; bendviewrot[5] = 0.3f;

			bends[6,0] = -450; bends[6,1] = 450; bends[6,2] = 450; bends[6,3] = 450; bends[6,4] = -450; bends[6,5] = -420; bends[6,6] = 450; bends[6,7] = -420;
			bends[6,8] = -200; bends[6,9] = 200; bends[6,10] = 200; bends[6,11] = 200; bends[6,12] = -200; bends[6,13] = -190; bends[6,14] = 200; bends[6,15] = -190;
			bends[6,16] = -40.0f; bends[6,17] = 40.0f; bends[6,18] = 40.0f; bends[6,19] = 40.0f; bends[6,20] = -40.0f; bends[6,21] = -40.0f; bends[6,22] = 40.0f; bends[6,23] = -40.0f;
			// Row 6 reverses the usual growth: the first set is widest (about ±450) and the last
			// narrowest (±40). The eye sits 605 units above the default with a steep -0.9 pitch.
			bendposheight[6] = defaultheight + 605.0f; bendviewrot[6] = -0.9f;

			bends[7,0] = -10; bends[7,1] = 60; bends[7,2] = 10; bends[7,3] = 60; bends[7,4] = -10; bends[7,5] = 40; bends[7,6] = 10; bends[7,7] = 40;
			bends[7,8] = -1000; bends[7,9] = -500; bends[7,10] = 1000; bends[7,11] = -500; bends[7,12] = -1000; bends[7,13] = -1000; bends[7,14] = 1000; bends[7,15] = -1000;
			bends[7,16] = -1990.0f; bends[7,17] = 1990.0f; bends[7,18] = 1990.0f; bends[7,19] = 1990.0f; bends[7,20] = -1990.0f; bends[7,21] = -1990.0f; bends[7,22] = 1990.0f; bends[7,23] = -1990.0f;
			bendposheight[7] = defaultheight-10; bendviewrot[7] = defaultviewrot+0.2f;

			bends[8,0] = 10; bends[8,1] = 10; bends[8,2] = -10; bends[8,3] = 10; bends[8,4] = 10; bends[8,5] = -10; bends[8,6] = -10; bends[8,7] = -10;
			bends[8,8] = 1000; bends[8,9] = 1000; bends[8,10] = -1000; bends[8,11] = 1000; bends[8,12] = 1000; bends[8,13] = -1000; bends[8,14] = -1000; bends[8,15] = -1000;
			bends[8,16] = 1990.0f; bends[8,17] = -1990.0f; bends[8,18] = -1990.0f; bends[8,19] = -1990.0f; bends[8,20] = 1990.0f; bends[8,21] = 1990.0f; bends[8,22] = -1990.0f; bends[8,23] = 1990.0f;
			bendposheight[8] = defaultheight+20; bendviewrot[8] = defaultviewrot;

			bends[9,0] = -10; bends[9,1] = 30; bends[9,2] = 10; bends[9,3] = 30; bends[9,4] = -10; bends[9,5] = 10; bends[9,6] = 10; bends[9,7] = 10;
			bends[9,8] = -1000; bends[9,9] = 2000; bends[9,10] = 1000; bends[9,11] = 2000; bends[9,12] = -1000; bends[9,13] = -20; bends[9,14] = 1000; bends[9,15] = -20;
			bends[9,16] = -1990.0f; bends[9,17] = 3970.0f; bends[9,18] = 1990.0f; bends[9,19] = 3970.0f; bends[9,20] = -1990.0f; bends[9,21] = -50; bends[9,22] = 1990.0f; bends[9,23] = -50;
			bendposheight[9] = defaultheight-5; bendviewrot[9] = -0.3f;

			bends[10,0] = -10; bends[10,1] = 20; bends[10,2] = 10; bends[10,3] = 20; bends[10,4] = -10; bends[10,5] = 0; bends[10,6] = 10; bends[10,7] = 0;
			bends[10,8] = -1000; bends[10,9] = 275; bends[10,10] = 1000; bends[10,11] = 275; bends[10,12] = -1000; bends[10,13] = -1700; bends[10,14] = 1000; bends[10,15] = -1700;
			bends[10,16] = -1990.0f; bends[10,17] = 540.0f; bends[10,18] = 1990.0f; bends[10,19] = 540.0f; bends[10,20] = -1990.0f; bends[10,21] = -3400.0f; bends[10,22] = 1990.0f; bends[10,23] = -3400.0f;
			bendposheight[10] = defaultheight+20; bendviewrot[10] = 0.6f;

			bends[11,0] = -10; bends[11,1] = 10; bends[11,2] = 10; bends[11,3] = 10; bends[11,4] = -10; bends[11,5] = -10; bends[11,6] = 10; bends[11,7] = -10;
			bends[11,8] = -500; bends[11,9] = 500; bends[11,10] = 500; bends[11,11] = 500; bends[11,12] = -500; bends[11,13] = -500; bends[11,14] = 500; bends[11,15] = -500;
			bends[11,16] = 1500; bends[11,17] = 0; bends[11,18] = 0; bends[11,19] = -1500; bends[11,20] = 0; bends[11,21] = 1500; bends[11,22] = -1500; bends[11,23] = 0;
			bendposheight[11] = defaultheight+10; bendviewrot[11] = defaultviewrot;

			// One two-float array per control point, so each point can be handed to the effect on
			// its own.
			bendpoints1 = new float[maxbend][];
			bendpoints2 = new float[maxbend][];
			for(int i=0;i<maxbend;i++) 
			{
				bendpoints1[i]=new float[2];
				bendpoints2[i]=new float[2];
			}

			try
			{
				// Shared, background access to the system mouse in absolute axis mode; a failure
				// is only reported and startup continues.
				mouse = new Microsoft.DirectX.DirectInput.Device(Microsoft.DirectX.DirectInput.SystemGuid.Mouse);
				
				mouse.SetCooperativeLevel(this, CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive);
				mouse.Properties.AxisModeAbsolute = true;
				mouse.Acquire();
			}
			catch
			{
				MessageBox.Show("Unable to create / acquire mouse");
			}

			// Corners of the closed path in the X/Z plane, visited 0 to 11 by screen one and 11
			// down to 0 by screen two; for example, the first leg runs 525 units along X from
			// (0,0) to (525,0).
			cornerPos[0] = new Vector2(0.0f,0.0f);
			cornerPos[1] = new Vector2(525.0f,0.0f);
			cornerPos[2] = new Vector2(525.0f,525.0f);
			cornerPos[3] = new Vector2(0.0f,525.0f);
			cornerPos[4] = new Vector2(0.0f,575.0f);
			cornerPos[5] = new Vector2(-425.0f,575.0f);
			cornerPos[6] = new Vector2(-425.0f,171.0f);
			cornerPos[7] = new Vector2(-525.0f,171.0f);
			cornerPos[8] = new Vector2(-525.0f,-875.0f);
			cornerPos[9] = new Vector2(-175.0f,-875.0f);
			cornerPos[10] = new Vector2(-175.0f,-625.0f);
			cornerPos[11] = new Vector2(0.0f,-625.0f);
			
			// Headings paired with the corners; updatePosAndRot negates them into rot1, so corner
			// 0's +π/2 gives the start heading -π/2.
			cornerRot[0] = turnLeft;
			cornerRot[1] = 0.0f;
			cornerRot[2] = turnRight;
			cornerRot[3] = 0.0f;
			cornerRot[4] = turnRight;
			cornerRot[5] = -(float)Math.PI;
			cornerRot[6] = turnRight;
			cornerRot[7] = -(float)Math.PI;
			cornerRot[8] = turnLeft;
			cornerRot[9] = 0.0f;
			cornerRot[10] = turnLeft;
			cornerRot[11] = 0.0f;

		}

		/// <summary>
		/// Keeps rendering while no window message is waiting, returning to the message loop as
		/// soon as input arrives.
		/// </summary>
		public void OnApplicationIdle(object sender, System.EventArgs args) 
		{
			while (AppStillIdle) 
			{
				renderFrame();
			}
		}

		/// <summary>
		/// One frame: reload whatever the devices lack, time the frame, then either show the black
		/// change-over or advance, animate, light and draw both screens.
		/// </summary>
		public void renderFrame() 
		{
			
			// Nothing can be drawn without device 1. The checks below rebuild resources that are
			// missing or were disposed, so the first frame does all the loading.
			if (device1 == null || device1.Disposed) return;
			if (world1 == null || world1.mesh == null || world1.mesh.Disposed) world1 = new Model("newmodel/world.x",device1);
			if (sky1 == null || sky1.mesh == null || sky1.mesh.Disposed) sky1 = new Model("newmodel/skycylinder.x",device1);
			if (bannern1 == null || bannern1.Disposed) 
			{
				GraphicsStream gstream;
				bannern1 = Mesh.FromFile("newmodel/banners/narrow_board.x",MeshFlags.Managed,device1,out gstream);
				bannern1.OptimizeInPlace(MeshFlags.OptimizeVertexCache,gstream);

				bannerw1 = Mesh.FromFile("newmodel/banners/wide_board.x",MeshFlags.Managed,device1,out gstream);
				bannerw1.OptimizeInPlace(MeshFlags.OptimizeVertexCache,gstream);

				signs1[0] = TextureLoader.FromFile(device1,"newmodel/banners/metal.jpg");
				signs1[1] = TextureLoader.FromFile(device1,"newmodel/banners/china-banner01.jpg");
				signs1[2] = TextureLoader.FromFile(device1,"newmodel/banners/china-banner02.jpg");
				signs1[3] = TextureLoader.FromFile(device1,"newmodel/banners/china-banner03.jpg");
				signs1[4] = TextureLoader.FromFile(device1,"newmodel/banners/china-banner04.jpg");
				signs1[5] = TextureLoader.FromFile(device1,"newmodel/banners/china-banner05.jpg");
				signs1[6] = TextureLoader.FromFile(device1,"newmodel/banners/tibet-banner01.jpg");
				signs1[7] = TextureLoader.FromFile(device1,"newmodel/banners/tibet-banner02.jpg");
				signs1[8] = TextureLoader.FromFile(device1,"newmodel/banners/tibet-banner03.jpg");
				signs1[9] = TextureLoader.FromFile(device1,"newmodel/banners/tibet-banner04.jpg");
				signs1[10] = TextureLoader.FromFile(device1,"newmodel/banners/tibet-banner05.jpg");
			}

			

			// Second-screen resources are derived from the first screen's copies, so this block
			// must follow the loading above.
			if (useDevice2)
			{
				if (world2 == null || world2.mesh == null || world2.mesh.Disposed) 
				{
					world2 = world1.Clone(device2);
				
					bannern2 = bannern1.Clone(bannern1.Options.Value,bannern1.VertexFormat,device2);
					bannerw2 = bannerw1.Clone(bannerw1.Options.Value,bannerw1.VertexFormat,device2);

					// Textures are loaded again from file for device 2; indices 7 to 10 take the
					// Tibet banners in a different order than signs1, so the two screens show them
					// on different signs.
					signs2[0] = TextureLoader.FromFile(device2,"newmodel/banners/metal.jpg");
					signs2[1] = TextureLoader.FromFile(device2,"newmodel/banners/china-banner01.jpg");
					signs2[2] = TextureLoader.FromFile(device2,"newmodel/banners/china-banner02.jpg");
					signs2[3] = TextureLoader.FromFile(device2,"newmodel/banners/china-banner03.jpg");
					signs2[4] = TextureLoader.FromFile(device2,"newmodel/banners/china-banner04.jpg");
					signs2[5] = TextureLoader.FromFile(device2,"newmodel/banners/china-banner05.jpg");
					signs2[6] = TextureLoader.FromFile(device2,"newmodel/banners/tibet-banner01.jpg");
					signs2[7] = TextureLoader.FromFile(device2,"newmodel/banners/tibet-banner03.jpg");
					signs2[8] = TextureLoader.FromFile(device2,"newmodel/banners/tibet-banner05.jpg");
					signs2[9] = TextureLoader.FromFile(device2,"newmodel/banners/tibet-banner02.jpg");
					signs2[10] = TextureLoader.FromFile(device2,"newmodel/banners/tibet-banner04.jpg");
				}
				if (sky2 == null || sky2.mesh == null || sky2.mesh.Disposed) 
				{
					sky2 = sky1.Clone(device2);
				}
				if (bannern2 == null || bannern2.Disposed) 
				{
					bannern2 = bannern1.Clone(bannern1.Options.Value,bannern1.VertexFormat,device2);
				}
			}
			

			// Created on the first frame so timing starts when rendering does.
			if (sw == null) 
			{
				sw = new Stopwatch();
				sw.Start();
			}

			
			float currentTime = sw.ElapsedMilliseconds;
			
			// Milliseconds since the previous frame; movement scales with it, so a long stall
			// produces one large step.
			float delta = currentTime-lastTime;
			sumDelta += (delta) / 100.0f;
			frameCount ++;

			lastTime = currentTime;
			
			
			// sumDelta counts 100 ms units: for example, 9 frames over 130 ms give sumDelta 1.3
			// and fps about 6.9.
			if (sumDelta > 1.25f) 
			{
				fps = frameCount / sumDelta;
				frameCount = 0;
				sumDelta = 0.0f;
			}
			
			// Change-over after a mouse click: both screens are cleared to black and presented,
			// and movement pauses. Drawing resumes once more than 200 ms of frame time have
			// accumulated.
			if (changeFlag) 
			{
				device1.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
				device1.Present();
				if (useDevice2) 
				{
					device2.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
					device2.Present();
				}
				timeCount += delta;
				if (timeCount > 200) 
				{
					changeFlag = false;
					timeCount = 0;
				}
			} 
			else 
			{
				
				// Movement runs before the bend animation and lighting, so both use this frame's
				// heading and bank.
				updatePosAndRot(delta);
				float maxang;
				// Types 2 and 3 animate their control points every frame, and types 8 and 9 keep
				// screen one level; other types keep the values set by changeProjection.
				switch(projType1) 
				{
					// Outer points 8 to 11 and middle points 4 to 7 slide in opposite directions,
					// the middle set at 0.6 of the outer step. From 0 the counter falls to -400,
					// then swings between +400 and -400, so the X values sway back and forth; the
					// Y values follow the counter's sign. Steps are per frame, not per
					// millisecond.
					case 2:
						maxang = 1;
						if(trigger1) 
						{
							if(triggercount1 < triggerlevel) triggercount1++;
							else trigger1 = false;
							
							bendpoints1[8][0] += maxang;
							bendpoints1[9][0] += maxang;
							bendpoints1[10][0] += maxang;
							bendpoints1[11][0] += maxang;
							bendpoints1[4][0] -= maxang*0.6f;
							bendpoints1[5][0] -= maxang*0.6f;
							bendpoints1[6][0] -= maxang*0.6f;
							bendpoints1[7][0] -= maxang*0.6f;
						} 
						else 
						{
							if(triggercount1 > -triggerlevel) triggercount1--;
							else trigger1 = true;
							
							bendpoints1[8][0] -= maxang;
							bendpoints1[9][0] -= maxang;
							bendpoints1[10][0] -= maxang;
							bendpoints1[11][0] -= maxang;
							bendpoints1[4][0] += maxang*0.6f;
							bendpoints1[5][0] += maxang*0.6f;
							bendpoints1[6][0] += maxang*0.6f;
							bendpoints1[7][0] += maxang*0.6f;
						}
						
						if(triggercount1 > 0) 
						{
							bendpoints1[8][1] += maxang;
							bendpoints1[9][1] += maxang;
							bendpoints1[10][1] += maxang;
							bendpoints1[11][1] += maxang;
							bendpoints1[4][1] -= maxang*0.6f;
							bendpoints1[5][1] -= maxang*0.6f;
							bendpoints1[6][1] -= maxang*0.6f;
							bendpoints1[7][1] -= maxang*0.6f;
						} 
						else 
						{
							bendpoints1[8][1] -= maxang;
							bendpoints1[9][1] -= maxang;
							bendpoints1[10][1] -= maxang;
							bendpoints1[11][1] -= maxang;
							bendpoints1[4][1] += maxang*0.6f;
							bendpoints1[5][1] += maxang*0.6f;
							bendpoints1[6][1] += maxang*0.6f;
							bendpoints1[7][1] += maxang*0.6f;
						}
					
						loadEffectWithBendPoints(1);
						break;
					// Moves the outer four points by 20 per frame in a crossing pattern, with
					// diagonal points going opposite ways. The counter swings between -800 and 80
					// (0.2 × 400), 880 frames each way, starting from 0.
					case 3:
						maxang = 20;
				
						if(trigger1) 
						{
							if(triggercount1 < triggerlevel*0.2f) triggercount1++;
							else trigger1 = false;
							
							bendpoints1[8][0] += maxang;
							bendpoints1[9][0] -= maxang;
							bendpoints1[10][0] += maxang;
							bendpoints1[11][0] -= maxang;
							bendpoints1[8][1] -= maxang;
							bendpoints1[9][1] -= maxang;
							bendpoints1[10][1] += maxang;
							bendpoints1[11][1] += maxang;
						} 
						else 
						{
							if(triggercount1 > -triggerlevel*2.0f) triggercount1--;
							else trigger1 = true;
							
							bendpoints1[8][0] -= maxang;
							bendpoints1[9][0] += maxang;
							bendpoints1[10][0] -= maxang;
							bendpoints1[11][0] += maxang;
							bendpoints1[8][1] += maxang;
							bendpoints1[9][1] += maxang;
							bendpoints1[10][1] -= maxang;
							bendpoints1[11][1] -= maxang;
						}
						
						loadEffectWithBendPoints(1);
						break;
					// Zeroes bank1 after updatePosAndRot has set it, so screen one is drawn level
					// for these types.
					case 8:
					case 9:
						bank1 = 0;
						break;
				}
				
				// Same animation for screen two with its own counter and trigger, so the two
				// screens move independently.
				if (useDevice2) 
				{
					switch(projType2) 
					{
						case 2:
							maxang = 1;
							if(trigger2) 
							{
								if(triggercount2 < triggerlevel) triggercount2++;
								else trigger2 = false;
							
								bendpoints2[8][0] += maxang;
								bendpoints2[9][0] += maxang;
								bendpoints2[10][0] += maxang;
								bendpoints2[11][0] += maxang;
								bendpoints2[4][0] -= maxang*0.6f;
								bendpoints2[5][0] -= maxang*0.6f;
								bendpoints2[6][0] -= maxang*0.6f;
								bendpoints2[7][0] -= maxang*0.6f;
							} 
							else 
							{
								if(triggercount2 > -triggerlevel) triggercount2--;
								else trigger2 = true;
							
								bendpoints2[8][0] -= maxang;
								bendpoints2[9][0] -= maxang;
								bendpoints2[10][0] -= maxang;
								bendpoints2[11][0] -= maxang;
								bendpoints2[4][0] += maxang*0.6f;
								bendpoints2[5][0] += maxang*0.6f;
								bendpoints2[6][0] += maxang*0.6f;
								bendpoints2[7][0] += maxang*0.6f;
							}
						
							if(triggercount2 > 0) 
							{
								bendpoints2[8][1] += maxang;
								bendpoints2[9][1] += maxang;
								bendpoints2[10][1] += maxang;
								bendpoints2[11][1] += maxang;
								bendpoints2[4][1] -= maxang*0.6f;
								bendpoints2[5][1] -= maxang*0.6f;
								bendpoints2[6][1] -= maxang*0.6f;
								bendpoints2[7][1] -= maxang*0.6f;
							} 
							else 
							{
								bendpoints2[8][1] -= maxang;
								bendpoints2[9][1] -= maxang;
								bendpoints2[10][1] -= maxang;
								bendpoints2[11][1] -= maxang;
								bendpoints2[4][1] += maxang*0.6f;
								bendpoints2[5][1] += maxang*0.6f;
								bendpoints2[6][1] += maxang*0.6f;
								bendpoints2[7][1] += maxang*0.6f;
							}
					
							loadEffectWithBendPoints(2);
							break;
						case 3:
							maxang = 20;
				
							if(trigger2) 
							{
								if(triggercount2 < triggerlevel*0.2f) triggercount2++;
								else trigger2 = false;
							
								bendpoints2[8][0] += maxang;
								bendpoints2[9][0] -= maxang;
								bendpoints2[10][0] += maxang;
								bendpoints2[11][0] -= maxang;
								bendpoints2[8][1] -= maxang;
								bendpoints2[9][1] -= maxang;
								bendpoints2[10][1] += maxang;
								bendpoints2[11][1] += maxang;
							} 
							else 
							{
								if(triggercount2 > -triggerlevel*2.0f) triggercount2--;
								else trigger2 = true;
							
								bendpoints2[8][0] -= maxang;
								bendpoints2[9][0] += maxang;
								bendpoints2[10][0] -= maxang;
								bendpoints2[11][0] += maxang;
								bendpoints2[8][1] += maxang;
								bendpoints2[9][1] += maxang;
								bendpoints2[10][1] -= maxang;
								bendpoints2[11][1] -= maxang;
							}
						
							loadEffectWithBendPoints(2);
							break;
						case 8:
						case 9:
							bank2 = 0;
							break;
					}
				}
	
				// Rotates each of the three light directions by the viewer's heading and bank,
				// normalizes it and flattens it back into nine floats for the effect. The effect
				// is told there are two lights.
				Vector4[] delta1 = new Vector4[3];
				Matrix rotMatrix1 = Matrix.RotationY(rot1) * Matrix.RotationZ(bank1);
				for(int j = 0;j+2 < pLightDir.Length;j += 3) 
				{
					delta1[j/3] = Vector3.Transform(new Vector3(pLightDir[j],pLightDir[j+1],pLightDir[j+2]),rotMatrix1);
					delta1[j/3].Normalize();
				}
				float[] deltaLight1 = new float[9];
				for(int j = 0;j < delta1.Length;j++) 
				{
					deltaLight1[j*3] = delta1[j].X;
					deltaLight1[j*3+1] = delta1[j].Y;
					deltaLight1[j*3+2] = delta1[j].Z;
				}
				effect1.SetValue("g_LightAmbient",lightambient);
				effect1.SetValue("g_LightDir",deltaLight1);
				effect1.SetValue("g_LightDiffuse",pLightDiffuse);
				effect1.SetValue("g_nNumLights",2);

				// Same lighting for screen two, using rot2 and bank2.
				if (useDevice2) 
				{
					Vector4[] delta2 = new Vector4[3];
					Matrix rotMatrix = Matrix.RotationY(rot2) * Matrix.RotationZ(bank2);
					for(int j = 0;j+2 < pLightDir.Length;j += 3) 
					{
						delta2[j/3] = Vector3.Transform(new Vector3(pLightDir[j],pLightDir[j+1],pLightDir[j+2]),rotMatrix);
						delta2[j/3].Normalize();
					}
					float[] deltaLight2 = new float[9];
					for(int j = 0;j < delta2.Length;j++) 
					{
						deltaLight2[j*3] = delta2[j].X;
						deltaLight2[j*3+1] = delta2[j].Y;
						deltaLight2[j*3+2] = delta2[j].Z;
					}
					
					effect2.SetValue("g_LightAmbient",lightambient);
					effect2.SetValue("g_LightDir",deltaLight2);
					effect2.SetValue("g_LightDiffuse",pLightDiffuse);
					effect2.SetValue("g_nNumLights",2);
				}

				// This block of code is for frame capture.
				if (captureFlag && device1 != null) 
				{
					// Saves numFrames back-buffer images of screen one. Between shots the
					// simulation advances 60 steps of 1 ms, so consecutive images are 60 ms of
					// path apart, independent of real time.
					for (int i=0;i<numFrames;i++) 
					{
						device1.Clear( ClearFlags.Target | ClearFlags.ZBuffer, Color.Navy,  1.0f, 0);
						device1.Present();
						draw(device1,effect1,world1,bannern1,bannerw1,pos1,rot1,bank1,sky1,viewMatrix1,signs1);
						Surface backBuffer = device1.GetBackBuffer(0 , 0, BackBufferType.Mono);
						String str;
						// Zero-pads the frame index to three digits so names sort in order; for
						// example, run 2, frame 7 gives screen_2_007.jpg. This holds only while
						// numFrames stays at or below 1000.
						if (i < 10) str = "00" + i;
						else if (i < 100) str = "0" + i;
						else str = ""+i;
						SurfaceLoader.Save("screen_"+captureCounter+"_"+str+".jpg",ImageFileFormat.Jpg,backBuffer);
						for(int j = 0;j < 60;j++) updatePosAndRot(1.0f);
					}
					captureCounter ++;
					captureFlag = false;
					// Resets the frame timer so the time spent capturing does not become one huge
					// delta on the next frame.
					currentTime = sw.ElapsedMilliseconds;
					lastTime = currentTime;
				}

				// Screen one is drawn and presented first; screen two follows only when its device
				// exists.
				draw(device1,effect1,world1,bannern1,bannerw1,pos1,rot1,bank1,sky1,viewMatrix1,signs1);
				device1.Present();
				if (device2 != null && useDevice2) 
				{
					draw(device2,effect2,world2,bannern2,bannerw2,pos2,rot2,bank2,sky2,viewMatrix2,signs2);
					device2.Present();
				}					
			}
			
		}
		
		/// <summary>
		/// Renders one screen: clears to a red background, then draws the world, the ten signs and
		/// the sky. Each uses a world matrix that moves the scene so the viewer sits at a fixed
		/// offset from the origin.
		/// </summary>
		private void draw(Microsoft.DirectX.Direct3D.Device d, Microsoft.DirectX.Direct3D.Effect e, Model w, Mesh bn, Mesh bw, Vector3 pos, float rot, float bank, Model sky, Matrix viewMatrix, Microsoft.DirectX.Direct3D.Texture[] signtextures) 
		{
			d.Clear(Microsoft.DirectX.Direct3D.ClearFlags.Target | Microsoft.DirectX.Direct3D.ClearFlags.ZBuffer,Color.FromArgb(238,29,35),1.0f,0);
			d.BeginScene();
			d.Transform.View = viewMatrix;

			// Row-vector order, applied left to right: scale the model by 100, rotate -π/2 about
			// X, shift by -pos, add the fixed (0,-115,-150) offset, then apply heading and bank.
			// The effect receives world×view and world×view×projection.
			Microsoft.DirectX.Matrix wMatrix = Microsoft.DirectX.Matrix.Scaling(100,100,100)*Microsoft.DirectX.Matrix.RotationX(turnRight)*Microsoft.DirectX.Matrix.Translation(-pos)*Microsoft.DirectX.Matrix.Translation(0,-115,-150)*Microsoft.DirectX.Matrix.RotationY(rot)*Microsoft.DirectX.Matrix.RotationZ(bank);
			d.Transform.World = wMatrix;
			e.SetValue("worldMatrix",wMatrix*viewMatrix);
			e.SetValue("worldViewProjection",wMatrix*viewMatrix*projMatrix);
			w.Draw(e);
			
			d.Material = bannermat;
			// Sign positions are X/Z world coordinates, and turn rotates a sign a quarter turn;
			// the first texture is always the metal frame.
			drawNarrowSign(bn,545,265,true,signtextures[0],signtextures[4],pos,rot,bank,viewMatrix,e,d);
			drawNarrowSign(bn,-270,590,false,signtextures[0],signtextures[5],pos,rot,bank,viewMatrix,e,d);
			drawNarrowSign(bn,305,545,false,signtextures[0],signtextures[9],pos,rot,bank,viewMatrix,e,d);
			drawNarrowSign(bn,-435,440,true,signtextures[0],signtextures[10],pos,rot,bank,viewMatrix,e,d);
			drawWideSign(bw,-500,-80,false,signtextures[0],signtextures[1],pos,rot,bank,viewMatrix,e,d);
			drawWideSign(bw,-550,-465,false,signtextures[0],signtextures[6],pos,rot,bank,viewMatrix,e,d);
			drawWideSign(bw,-395,-850,true,signtextures[0],signtextures[2],pos,rot,bank,viewMatrix,e,d);
			drawWideSign(bw,-150,-770,false,signtextures[0],signtextures[7],pos,rot,bank,viewMatrix,e,d);
			drawWideSign(bw,30,-335,false,signtextures[0],signtextures[3],pos,rot,bank,viewMatrix,e,d);
			drawWideSign(bw,290,-30,true,signtextures[0],signtextures[8],pos,rot,bank,viewMatrix,e,d);

			// The sky uses the same placement narrowed to 0.7 in X and Z, with a view of only the
			// default pitch, so F/V pitch changes do not tilt it. The screen's view is restored
			// afterwards.
			wMatrix = Microsoft.DirectX.Matrix.Scaling(100,100,100)*Microsoft.DirectX.Matrix.RotationX(turnRight)*Microsoft.DirectX.Matrix.Translation(-pos)*Microsoft.DirectX.Matrix.Translation(0,-115,-150)*Microsoft.DirectX.Matrix.RotationY(rot)*Microsoft.DirectX.Matrix.RotationZ(bank);
			if (sky != null) 
			{
				d.Transform.World = wMatrix * Microsoft.DirectX.Matrix.Scaling(0.7f,1,0.7f);
				d.Transform.View = Microsoft.DirectX.Matrix.RotationX(defaultviewrot);
				sky.Draw();
				d.Transform.View = viewMatrix;

			}

			d.EndScene();
		
		}

		/// <summary>
		/// True while the thread's message queue is empty; PeekMessage without a removal flag only
		/// looks at the queue.
		/// </summary>
		private bool AppStillIdle 
		{
			get 
			{
				NativeMethods.Message msg;
				return !NativeMethods.PeekMessage(out msg, IntPtr.Zero, 0, 0, 0);
			}
		}

		/// <summary>
		/// Chooses vertex processing for each adapter from its caps, builds the present parameters,
		/// creates the devices and loads the effect into each. Returns false if no depth format
		/// fits or a DirectX exception is thrown.
		/// </summary>
		public bool InitializeGraphics() 
		{
			displaymode1 = Microsoft.DirectX.Direct3D.Manager.Adapters[0].CurrentDisplayMode;
			caps1 = Microsoft.DirectX.Direct3D.Manager.GetDeviceCaps(0,Microsoft.DirectX.Direct3D.DeviceType.Hardware);

			// Hardware transform and lighting enables hardware vertex processing, plus a pure
			// device when offered; otherwise vertex work runs in software.
			if (caps1.DeviceCaps.SupportsHardwareTransformAndLight) 
			{
				flags1 = CreateFlags.HardwareVertexProcessing;
				if (caps1.DeviceCaps.SupportsPureDevice) 
				{
					flags1 |= CreateFlags.PureDevice;
				}
			} 
			else 
			{
				flags1 = CreateFlags.SoftwareVertexProcessing;
			}

			if (useDevice2) 
			{
				// With one adapter the second screen is switched off here, before the present
				// parameters are built.
				if (Microsoft.DirectX.Direct3D.Manager.Adapters.Count > 1) 
				{
					displaymode2 = Microsoft.DirectX.Direct3D.Manager.Adapters[1].CurrentDisplayMode;
					caps2 = Microsoft.DirectX.Direct3D.Manager.GetDeviceCaps(1,Microsoft.DirectX.Direct3D.DeviceType.Hardware);
				
					if (caps2.DeviceCaps.SupportsHardwareTransformAndLight) 
					{
						flags2 = CreateFlags.HardwareVertexProcessing;
						if (caps2.DeviceCaps.SupportsPureDevice) 
						{
							flags2 |= CreateFlags.PureDevice;
						}
					} 
					else 
					{
						flags2 = CreateFlags.SoftwareVertexProcessing;
					}
				} 
				else 
				{
					useDevice2 = false;
				}
			}

			if (!BuildPresentParameters()) 
			{
				return false;
			}

			
			try 
			{
				// Device 1 uses adapter 0 and this form's handle; dxLoaded must run on each device
				// before it draws.
				device1 = new Microsoft.DirectX.Direct3D.Device(0,Microsoft.DirectX.Direct3D.DeviceType.Hardware,this.Handle,flags1,pp1);
				dxLoaded(device1);
				
				
				Assembly a = Assembly.GetExecutingAssembly();
				// The effect is read from an embedded resource named after the default namespace
				// and file; GetManifestResourceStream returns null when that name is not found.
				System.IO.Stream s=a.GetManifestResourceStream("EvolveProjection.diffuse.fx");
				effect1 = Microsoft.DirectX.Direct3D.Effect.FromStream(device1, s, null, null, Microsoft.DirectX.Direct3D.ShaderFlags.NotCloneable,null);
				s.Close();
				s.Dispose();

				if (useDevice2) 
				{
					device2 = new Microsoft.DirectX.Direct3D.Device(1,Microsoft.DirectX.Direct3D.DeviceType.Hardware,this.Handle,flags2,pp2);
					dxLoaded(device2);
					s=a.GetManifestResourceStream("EvolveProjection.diffuse.fx");
					effect2 = Microsoft.DirectX.Direct3D.Effect.FromStream(device2, s, null, null, Microsoft.DirectX.Direct3D.ShaderFlags.NotCloneable,null);
					s.Close();
					s.Dispose();
				}
			
				// Lights are set only after the devices exist, and renderFrame rotates them from
				// the first frame. The first direction has length about 0.94 before the per-frame
				// normalizing.
				pLightDir = new float[9] {4.0f/18.0f,-4.0f/18.0f,-16.0f/18.0f,-0.0275558f,0.3306696f,0.01102232f,0,0,0};
				pLightDiffuse = new float[12] {0.8f,0.8f,0.8f,0.8f,0.8f,0.8f,0.8f,0.8f,0,0,0,0.8f};
				System.Drawing.Font font = new System.Drawing.Font("Arial", 12, FontStyle.Regular);

				return true;
			}
			catch (Microsoft.DirectX.DirectXException ) {
				// Only DirectX failures become false here, and Main then shows its message; other
				// exceptions propagate.
				return false;
			}
		}
		/// <summary>
		/// Per-device render setup: 45° perspective with near plane 20 and far plane 3000, no
		/// culling so signs show both faces, linear texture filtering, and a white material for the
		/// signs.
		/// </summary>
		private void dxLoaded(Microsoft.DirectX.Direct3D.Device dev) 
		{

			// projMatrix and bannermat are single fields, so after the second device's call they
			// hold that device's values.
			projMatrix = Matrix.PerspectiveFovLH((float)Math.PI/4,(float)dev.Viewport.Width/dev.Viewport.Height,20.0f,3000.0f);
			dev.Transform.Projection = projMatrix;
			dev.RenderState.CullMode = Microsoft.DirectX.Direct3D.Cull.None;
			dev.RenderState.Lighting = false;
			dev.RenderState.NormalizeNormals = true;
			this.Cursor.Dispose();

			dev.SamplerState[0].MinFilter = TextureFilter.Linear;
			dev.SamplerState[0].MagFilter = TextureFilter.Linear;

			bannermat = new Microsoft.DirectX.Direct3D.Material();
			bannermat.Specular = bannermat.Diffuse = bannermat.Ambient = Color.White;

		}

		/// <summary>
		/// Fills full-screen present parameters matching each adapter's current display mode.
		/// Returns false when neither D24S8 nor D16 depth is supported, which makes
		/// InitializeGraphics fail.
		/// </summary>
		public bool BuildPresentParameters() 
		{

			pp1 = new PresentParameters();

			Format format1 = displaymode1.Format;
			if (Manager.CheckDeviceFormat(0, DeviceType.Hardware, format1, 
				Usage.DepthStencil, ResourceType.Surface, DepthFormat.D24S8)) 
			{
				pp1.AutoDepthStencilFormat = DepthFormat.D24S8;
			} 
			else if (Manager.CheckDeviceFormat(0, DeviceType.Hardware, format1, 
				Usage.DepthStencil, ResourceType.Surface, DepthFormat.D16)) 
			{
				pp1.AutoDepthStencilFormat = DepthFormat.D16;
			} 
			else 
			{
				return (false);
			}

			pp1.BackBufferWidth = displaymode1.Width;
			pp1.BackBufferHeight = displaymode1.Height;
			pp1.BackBufferFormat = format1;
			// Setup buffer multisampling
			pp1.BackBufferCount = 1;
			pp1.MultiSample = MultiSampleType.None;
			pp1.MultiSampleQuality = 0;
			pp1.SwapEffect = SwapEffect.Discard;
			pp1.DeviceWindowHandle = this.Handle;
			pp1.Windowed = false;
			pp1.EnableAutoDepthStencil = true;
			pp1.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.DiscardDepthStencil;
			pp1.FullScreenRefreshRateInHz = displaymode1.RefreshRate;
			// Immediate presentation does not wait for vertical retrace, so the idle loop renders
			// as fast as it can.
			pp1.PresentationInterval = Microsoft.DirectX.Direct3D.PresentInterval.Immediate;

			if (useDevice2) 
			{
				pp2 = new PresentParameters();

				Format format2 = displaymode2.Format;
				if (Manager.CheckDeviceFormat(1, DeviceType.Hardware, format1, 
					Usage.DepthStencil, ResourceType.Surface, DepthFormat.D24S8)) 
				{
					pp2.AutoDepthStencilFormat = DepthFormat.D24S8;
				} 
				else if (Manager.CheckDeviceFormat(1, DeviceType.Hardware, format1, 
					Usage.DepthStencil, ResourceType.Surface, DepthFormat.D16)) 
				{
					pp2.AutoDepthStencilFormat = DepthFormat.D16;
				} 
				else 
				{
					return (false);
				}

				pp2.BackBufferWidth = displaymode2.Width;
				pp2.BackBufferHeight = displaymode2.Height;
				pp2.BackBufferFormat = format1;
				// Setup buffer multisampling
				pp2.BackBufferCount = 1;
				pp2.MultiSample = MultiSampleType.None;
				pp2.MultiSampleQuality = 0;
				pp2.SwapEffect = SwapEffect.Discard;
				pp2.DeviceWindowHandle = this.Handle;
				pp2.Windowed = false;
				pp2.EnableAutoDepthStencil = true;
				pp2.PresentFlag = Microsoft.DirectX.Direct3D.PresentFlag.DiscardDepthStencil;
				pp2.FullScreenRefreshRateInHz = displaymode2.RefreshRate;
				pp2.PresentationInterval = Microsoft.DirectX.Direct3D.PresentInterval.Immediate;

			}
			return (true);
		}

		/// <summary>
		/// Manual controls act on screen one only and stop its automatic path. Number keys and
		/// Backspace switch the projection on both screens without the black change-over.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Step for the movement keys; J/K turn by 5/π×0.04 ≈ 0.064 rad and F/V pitch by
			// 5/π×0.01 ≈ 0.016 rad.
			float move = 5.0f;
			switch(e.KeyCode) 
			{
				case Keys.Escape:
					// Releases screen one's effect, world and device, plus world2, then closes the
					// form.
					effect1.Dispose();
					world1.Dispose();
					device1.Dispose();
					if (useDevice2 && world2 != null) world2.Dispose();
					Close();
					break;
				
				case Keys.Up:
				case Keys.W:
					// Moves relative to the current heading by rotating the step by -rot1; for
					// example, with rot1 = 0, Up adds 5 to Z.
					pos1 += Vector3.TransformCoordinate(new Vector3(0,0,move),Matrix.RotationY(-rot1));
					moving = false;
					break;
				case Keys.Down:
				case Keys.S:
					pos1 += Vector3.TransformCoordinate(new Vector3(0,0,-move),Matrix.RotationY(-rot1));
					moving = false;
					break;
				case Keys.Left:
				case Keys.A:
					pos1 += Vector3.TransformCoordinate(new Vector3(-move,0,0),Matrix.RotationY(-rot1));
					moving = false;
					break;
				case Keys.Right:
				case Keys.D:
					pos1 += Vector3.TransformCoordinate(new Vector3(move,0,0),Matrix.RotationY(-rot1));
					moving = false;
					break;
				case Keys.J:
					rot1+=(float)(move/Math.PI*0.04);
					moving = false;
					break;
				case Keys.K:
					rot1-=(float)(move/Math.PI*0.04);
					moving = false;
					break;
				case Keys.E:
					pos1.Y += move;
					moving = false;
					break;
				case Keys.C:
					pos1.Y -= move;
					moving = false;
					break;
				case Keys.F:
					// Pitch accumulates in viewMatrix1 until a projection change replaces the
					// matrix.
					viewMatrix1*= Matrix.RotationX(-move/(float)Math.PI*0.01f);
					moving = false;
					break;
				case Keys.V:
					viewMatrix1*= Matrix.RotationX(move/(float)Math.PI*0.01f);
					moving = false;
					break;
				case Keys.P:
					captureFlag = true;
					break;
				// Keys 1 to 9 and 0 pick types 0 to 9 on both screens.
				case Keys.D1:
					changeProjection(1,0,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,0,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D2:
					changeProjection(1,1,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,1,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D3:
					changeProjection(1,2,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,2,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D4:
					changeProjection(1,3,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,3,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D5:
					changeProjection(1,4,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,4,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D6:
					changeProjection(1,5,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,5,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D7:
					changeProjection(1,6,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,6,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D8:
					changeProjection(1,7,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,7,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D9:
					changeProjection(1,8,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,8,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.D0:
					changeProjection(1,9,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,9,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.Back:
					// Cycles through all sixteen types, wrapping from 15 to 0.
					changeProjection(1,(projType1+1) % 16,ref pos1,ref viewMatrix1,ref effect1);
					if (useDevice2) changeProjection(2,(projType2+1) % 16,ref pos2,ref viewMatrix2,ref effect2);
					break;
				case Keys.Tab:
					Console.WriteLine("Pos is "+pos1.X+", "+pos1.Y+", "+pos1.Z+" - Rot is + "+rot1);
					break;
				case Keys.Add:
					// Changes only the target speed; updatePosAndRot replaces it at the next
					// random speed change.
					speed1 += 0.2f;
					break;
				case Keys.Subtract:
					speed1 -= 0.2f;
					break;
			}
			base.OnKeyDown(e);
		}
		
		/// <summary>
		/// A click moves screen one to the next type and gives screen two a random different type
		/// from 0 to 14, then starts the black change-over.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) 
		{
			base.OnMouseDown(e);
			int newProj = (projType1+1) % 16;
			changeProjection(1,newProj,ref pos1,ref viewMatrix1,ref effect1);
			if (useDevice2) 
			{
				// Draws again until the pick differs from the current type; if projType2 is 15,
				// the first draw already differs.
				newProj = projType2;
				while(newProj == projType2) newProj = r.Next(0,maxProjType);
				changeProjection(2,newProj,ref pos2,ref viewMatrix2,ref effect2);
			}
			changeFlag = true;
		}
		/// <summary>
		/// Copies bend row index into the control points of screen which (1, otherwise 2), pair i
		/// from columns 2i and 2i+1. An out-of-range index keeps the previously selected row and
		/// just copies it again; callers here pass 0 to 11.
		/// </summary>
		private void changeBend(int index,int which) 
		{
			if (which == 1) 
			{
				if(index >= 0 && index < maxbend) currentbend1 = index;
				for(int i = 0; i< maxbend;i++) 
				{
					bendpoints1[i][0] = bends[currentbend1,i*2];
					bendpoints1[i][1] = bends[currentbend1,i*2+1];
				}
				
			}		
			else 
			{
				if(index >= 0 && index < maxbend) currentbend2 = index;
				for(int i = 0; i< maxbend;i++) 
				{
					bendpoints2[i][0] = bends[currentbend2,i*2];
					bendpoints2[i][1] = bends[currentbend2,i*2+1];
				}
				
			}
		}
		/// <summary>
		/// Switches the chosen effect to the bend technique and uploads the twelve points as three
		/// sets of four: points 0–3, 4–7 and 8–11. Nothing is sent while effect1 is missing or
		/// disposed.
		/// </summary>
		private void loadEffectWithBendPoints(int which) 
		{
			if (effect1 == null || effect1.Disposed) return;
			if (which == 1)
			{
				effect1.Technique = "NLProjectWithTexture";
				effect1.SetValue("p_s1p0",bendpoints1[0]);
				effect1.SetValue("p_s1p1",bendpoints1[1]);
				effect1.SetValue("p_s1p2",bendpoints1[2]);
				effect1.SetValue("p_s1p3",bendpoints1[3]);

				effect1.SetValue("p_s2p0",bendpoints1[4]);
				effect1.SetValue("p_s2p1",bendpoints1[5]);
				effect1.SetValue("p_s2p2",bendpoints1[6]);
				effect1.SetValue("p_s2p3",bendpoints1[7]);

				effect1.SetValue("p_s3p0",bendpoints1[8]);
				effect1.SetValue("p_s3p1",bendpoints1[9]);
				effect1.SetValue("p_s3p2",bendpoints1[10]);
				effect1.SetValue("p_s3p3",bendpoints1[11]);
			}
			else
			{
				effect2.Technique = "NLProjectWithTexture";
				effect2.SetValue("p_s1p0",bendpoints2[0]);
				effect2.SetValue("p_s1p1",bendpoints2[1]);
				effect2.SetValue("p_s1p2",bendpoints2[2]);
				effect2.SetValue("p_s1p3",bendpoints2[3]);

				effect2.SetValue("p_s2p0",bendpoints2[4]);
				effect2.SetValue("p_s2p1",bendpoints2[5]);
				effect2.SetValue("p_s2p2",bendpoints2[6]);
				effect2.SetValue("p_s2p3",bendpoints2[7]);

				effect2.SetValue("p_s3p0",bendpoints2[8]);
				effect2.SetValue("p_s3p1",bendpoints2[9]);
				effect2.SetValue("p_s3p2",bendpoints2[10]);
				effect2.SetValue("p_s3p3",bendpoints2[11]);
			}
		}
		/// <summary>
		/// Advances the viewers by delta ms along the corner path, screen one forwards when moving
		/// is set and screen two backwards. Each slows towards cornerspeed near corners, turns its
		/// heading across the last stretch before a corner and banks into the turn.
		/// </summary>
		private void updatePosAndRot(float delta) 
		{
			// Shared timer: when it passes changetime, both targets get new random speeds in
			// [0.01, 0.08) units/ms and the next interval is 3000 to 9999 ms.
			speedchangetime += delta;
			if(speedchangetime > changetime) 
			{
				speed1 = (float)(r.NextDouble()*0.07f)+0.01f;
				speed2 = (float)(r.NextDouble()*0.07f)+0.01f;
				changetime = (int)(r.NextDouble()*7000)+3000;
				speedchangetime = 0;
			}
			if (moving) 
			{
				
				// Only X and Z are steered; Y stays at the projection's eye height.
				Vector2 curr = new Vector2(pos1.X,pos1.Z);

				// the next stage is input to the current bend
				int pbend = (stage+1) % numStages;
				
				// distance from current stage to end
				float distSCB = Vector2.Length(curr - cornerPos[pbend]);
				
				// bring the current speed closer to the target speed
				// might get rid of this, all it does is introduce a slight
				// lag in changes to the speed at the cost of an array lookup
				// per frame.
				if (tspeed1 - speed1 > accel*delta) 
				{
					// tspeed1 moves one step of accel×delta per frame (0.0008 for a 16 ms frame):
					// down when it is more than a step above speed1, otherwise up.
					tspeed1 -= accel*delta;
				}
				else if (tspeed1 - speed1 < accel*delta) 
				{
					tspeed1 += accel*delta;
				}

				// if we would exceed the next stage in one timestep
				// just go to the next stage
				if (distSCB < tspeed1*delta) 
				{
					// Snaps to the corner and makes it the current stage; the unused rest of the
					// step is dropped.
					curr = cornerPos[pbend];
					stage = pbend;
					
				}
				else 
				{
					// distance between the current stage we are at and the player
					float distSC = Vector2.Length(curr - cornerPos[stage]);

					// distance between the stage the player is at and the stage
					// the player is traveling to
					float distSBSC = Vector2.Length(cornerPos[pbend] - cornerPos[stage]);

					// Length of the slow zone: a fifth of the leg, clamped to 25..200. The
					// 525-unit first leg gives 105, so speed is pulled towards cornerspeed within
					// 52.5 of the corner just left, and the turn starts 105 before the next one.
					float trg = Math.Min(200.0f,Math.Max(25.0f,distSBSC / 5.0f));
					
					if(distSC < trg / 2.0f) 
					{

						// x runs from 0 at the corner just left to 1 at the zone edge; because
						// tspeed1 feeds back each frame, the pull towards cornerspeed is strongest
						// right at the corner.
						float x = distSC / (trg / 2.0f);
						tspeed1 = x * tspeed1 + (1 - x) * cornerspeed;
					}
					else if(distSCB < trg)
					{
						// x falls from 1 at the zone edge to 0 at the corner. The heading blends
						// from the current stage's value to the next corner's, and bank peaks at x
						// = 0.5 with π×0.08 ≈ 0.25 rad, zero at both ends.
						float x = distSCB / trg;
						tspeed1 = (1 - x) * cornerspeed + x * tspeed1;
						float r1 = cornerRot[pbend];
						float r2 = cornerRot[stage];
						// fix up weird cases
						if(Math.Abs(r2 - r1) > Math.PI) 
						{
							// Makes the turn take the short way round: leaving corner 7 (-π) for
							// corner 8 (+π/2) the raw gap is 3π/2, so r2 becomes π and the turn is
							// a quarter turn.
							if(r2 > r1) r2 -= (float)(2.0f * Math.PI);
							else r2 += (float)(2.0f * Math.PI);
						}
						rot1 = -(x * r2 + (1 - x) * r1);
						bank1 = (float)((1 - Math.Abs(x - 0.5) * 2) * Math.PI * 0.08f);
						// The bank's sign follows the turn direction, judged from the adjusted
						// headings.
						if(r1 < r2) bank1 = -bank1;
					}
					else
					{
						// Between the two zones the viewer flies level.
						bank1 = 0;
					}
					
					// Steps tspeed1×delta towards the next corner; for example, 0.05 units/ms over
					// 16 ms moves 0.8 units.
					Vector2 dir = cornerPos[pbend] - curr;
					dir.Normalize();
					curr = curr + tspeed1*delta*dir;
				}
				
				pos1.X = curr.X;
				pos1.Z = curr.Y;
					
			}
			// Screen two ignores the moving flag and has no key controls.
			if (useDevice2) 
			{

				if (tspeed2 - speed2 > accel*delta) 
				{
					tspeed2 -= accel*delta;
				}
				else if (tspeed2 - speed2 < accel*delta) 
				{
					tspeed2 += accel*delta;
				}

				Vector2 curr = new Vector2(pos2.X,pos2.Z);

				int pbend;

				// Travels the corners in reverse, wrapping from 0 to 11.
				if (stage2 > 0) pbend = stage2 - 1; else pbend = 11;
				
				float distSCB = Vector2.Length(curr - cornerPos[pbend]);
				
				if (distSCB < tspeed2*delta) 
				{
					curr = cornerPos[pbend];
					stage2 = pbend;
					
				}
				else 
				{
					float distSC = Vector2.Length(curr - cornerPos[stage2]);
					float distSBSC = Vector2.Length(cornerPos[pbend] - cornerPos[stage2]);

					float trg = Math.Min(200.0f,Math.Max(25.0f,distSBSC / 5.0f));
					// Unlike screen one, the slowdown after leaving a corner spans the full zone
					// length, not half of it.
					if(distSC < trg) 
					{
						float x = distSC / trg;
						tspeed2 = (1 - x) * cornerspeed + x * tspeed2;
					}
					else if(distSCB < trg)
					{
						float x = distSCB / trg;
						tspeed2 = (1 - x) * cornerspeed + x * tspeed2;
						// Headings are turned by π because the path runs backwards: far from the
						// corner the heading comes from pbend, at the corner from the entry before
						// it. Leaving corner 0 for 11, r2 = π and r1 = cornerRot[10]+π = 3π/2, so
						// rot2 goes from -π to -3π/2.
						float r2 = cornerRot[pbend]+(float)Math.PI;
						float r1;
						if (pbend > 0) r1 = cornerRot[pbend-1]+(float)Math.PI;else r1 = cornerRot[11]+(float)Math.PI;
						if(Math.Abs(r2 - r1) > Math.PI) 
						{
							if(r1 > r2) r1 -= (float)(2.0f * Math.PI);
							else r1 += (float)(2.0f * Math.PI);
						}
						rot2 = -((1 - x) * r1 + x * r2);
						bank2 = (float)((1 - Math.Abs(x - 0.5) * 2) * Math.PI * 0.08f);
						if(r2 > r1) bank2 = -bank2;
					}
					else
					{
						bank2 = 0;
					}

					Vector2 dir = cornerPos[pbend] - curr;
					dir.Normalize();
					curr = curr + tspeed2*delta*dir;
				}
				pos2.X = curr.X;
				pos2.Z = curr.Y;
			}
		}
		
		/// <summary>
		/// Sets a screen's projection type: resets its trigger counter, then sets eye height, view
		/// pitch and technique. Types 2 and 3 load bend row 0, and types 4 to 15 load row type−4
		/// with that row's height and pitch; type 9 uses row 5, eye height 30 and pitch 0.3.
		/// </summary>
		private void changeProjection(int whichDevice, int newProjType, ref Microsoft.DirectX.Vector3 pos, ref Microsoft.DirectX.Matrix viewMatrix,ref Microsoft.DirectX.Direct3D.Effect effect) 
		{
			if (whichDevice == 1) 
			{
				projType1 = newProjType;
				
				triggercount1 = 0;
			}
			else 
			{
				projType2 = newProjType;
				
				triggercount2 = 0;
			}
			switch(newProjType) 
			{
				case 0:
					
					// The view matrix is replaced outright, so any F/V pitch changes are
					// discarded.
					pos.Y = defaultheight-6; 
					viewMatrix = Matrix.RotationX(defaultviewrot);
					effect.Technique = "RenderSceneWithTexture1Light";
					break;
				case 1:
					
					pos.Y = defaultheight+7; 
					viewMatrix = Matrix.RotationX(defaultviewrot);
					effect.Technique = "NLSphericalWithTexture";
					break;
				case 2:
				
					pos.Y = defaultheight+16; 
					viewMatrix = Matrix.RotationX(defaultviewrot-0.1f);
					effect.Technique = "NLProjectWithTexture";
					changeBend(0,whichDevice);
					loadEffectWithBendPoints(whichDevice);
					break;
				case 3:
				
					pos.Y = defaultheight+12; 
					viewMatrix = Matrix.RotationX(defaultviewrot);
					effect.Technique = "NLProjectWithTexture";
					changeBend(0,whichDevice);
					loadEffectWithBendPoints(whichDevice);
					break;
				default:
					// Types above 15 would index past the twelve rows; every caller here stays
					// within 0 to 15.
					int bendIndex = newProjType-4;
					
					pos.Y = bendposheight[bendIndex];
					viewMatrix = Matrix.RotationX(bendviewrot[bendIndex]);
					changeBend(bendIndex,whichDevice);
					// For these types the technique is set inside loadEffectWithBendPoints.
					loadEffectWithBendPoints(whichDevice);
					break;
			}
		}
		/// <summary>
		/// Draws a narrow sign at (x, y) on the ground plane as four subsets, the first two with t1
		/// and the last two with t2, each in its own effect pass; the texture slot is cleared
		/// afterwards.
		/// </summary>
		private void drawNarrowSign(Mesh b, float x, float y, bool turn, Microsoft.DirectX.Direct3D.Texture t1,Microsoft.DirectX.Direct3D.Texture t2,Vector3 pos, float rot, float bank, Matrix viewMatrix,Effect e,Microsoft.DirectX.Direct3D.Device d) 
		{
			// half height = 2.705
			// half w = 0.545
			Matrix turnMatrix;
			if(turn) turnMatrix = Matrix.RotationY(turnLeft); else turnMatrix = Matrix.Identity;
			// Scaled to 0.4 in X and 3 in Y and Z, turned if requested and lifted to height 13.5,
			// then moved by the same viewer transform as the world.
			Matrix signMatrix = Matrix.Scaling(0.4f,3,3)*turnMatrix*Matrix.Translation(x,13.5f,y)*Matrix.Translation(-pos)*Matrix.RotationY(rot)*Matrix.RotationZ(bank);
			d.Transform.World = signMatrix;
			e.SetValue("worldMatrix",signMatrix*viewMatrix);
			e.SetValue("worldViewProjection",signMatrix*viewMatrix*projMatrix);
			for(int i = 0;i < 4;i++) 
			{
				if(e == null) 
				{
					if (i<2) d.SetTexture(0,t1); else d.SetTexture(0,t2);
					b.DrawSubset(i);
				}
				else 
				{
					e.Begin(0);
					e.BeginPass(0);
					if (i<2) d.SetTexture(0,t1); else d.SetTexture(0,t2);
					b.DrawSubset(i);
					e.EndPass();
					e.End();
				}
			}
			d.SetTexture(0,null);
		}

		/// <summary>
		/// Wide sign: subset 0 gets t1 and subset 1 gets t2, scaled 4 by 4 and 0.4 thick at height
		/// 11.1, each subset drawn in its own effect pass.
		/// </summary>
		private void drawWideSign(Microsoft.DirectX.Direct3D.Mesh b, float x, float y, bool turn, Microsoft.DirectX.Direct3D.Texture t1,Microsoft.DirectX.Direct3D.Texture t2,Vector3 pos, float rot, float bank, Matrix viewMatrix,Effect e,Microsoft.DirectX.Direct3D.Device d) 
		{
			Matrix turnMatrix;
			if(turn) turnMatrix = Matrix.RotationY(turnLeft); else turnMatrix = Matrix.Identity;
			Matrix signMatrix = Matrix.Scaling(4,4,0.4f)*turnMatrix*Matrix.Translation(x,11.1f,y)*Matrix.Translation(-pos)*Matrix.RotationY(rot)*Matrix.RotationZ(bank);
			d.Transform.World = signMatrix;
			e.SetValue("worldMatrix",signMatrix*viewMatrix);
			e.SetValue("worldViewProjection",signMatrix*viewMatrix*projMatrix);

			e.Begin(0);
			e.BeginPass(0);
			d.SetTexture(0,t1);
			b.DrawSubset(0);
			e.EndPass();
			e.End();

			e.Begin(0);
			e.BeginPass(0);
			d.SetTexture(0,t2);
			b.DrawSubset(1);
			e.EndPass();
			e.End();

			d.SetTexture(0,null);
		}

		/// <summary>
		/// Standard form cleanup; the Direct3D objects are released in the Escape handler, not
		/// here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(917, 794);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Name = "Form1";
			this.Text = "Perspectives";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.ResumeLayout(false);

		}

		#endregion
	}
}
