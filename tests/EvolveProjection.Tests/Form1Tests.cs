using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace EvolveProjection.Tests
{
	/// <summary>
	/// The tests reach Program's fields and methods by name through Get, Set, Call and Key.
	/// Renaming a field there breaks them.
	/// </summary>
	public class Form1Tests
	{
		/// <summary>
		/// Colour expected at the centre of a shown frame.
		/// </summary>
		static readonly Color Red = Color.FromArgb(238, 29, 35);

		[Fact]
		public void StartLoadsTheCourseAndDrawsFramesUntilAMessageWaits()
		{
			using (Program p = new Program())
			{
				Assert.NotNull(p.Get<Effect>("effect1"));
				p.Set("pos1", new Vector3(0, 9, 0));
				p.Set("stage", 0);
				bool idle = true;
				// Sends a message every 300 ms so the idle render loop notices one and returns.
				// After 50 tries (15 s) it forces a failure rather than letting the test hang.
				Thread other = new Thread(() =>
				{
					for (int i = 0; i < 50 && idle; i++)
					{
						Thread.Sleep(300);
						p.SendXEvent();
					}
					if (idle)
						p.Set("pLightDir", null);	// the loop missed every message: make it fail
				});
				other.Start();
				Application.DoEvents();
				p.OnApplicationIdle(null, EventArgs.Empty);
				idle = false;
				other.Join();
				Assert.Equal("newmodel/world.x", p.Get<Model>("world1").meshfilename);
				Assert.Equal("newmodel/skycylinder.x", p.Get<Model>("sky1").meshfilename);
				Assert.NotNull(p.Get<Mesh>("bannern1"));
				Assert.NotNull(p.Get<Mesh>("bannerw1"));
				Assert.DoesNotContain(null, p.Get<Texture[]>("signs1"));
				Assert.True(p.Get<Vector3>("pos1").X > 0);
				Program.AssertColour(Red, p.ShownColour());
			}
		}

		[Fact]
		public void LeftAloneTheCamerasFlyTheCourseEachItsOwnWay()
		{
			using (Program p = new Program())
			{
				p.Set("pos1", new Vector3(0, 9, 0));
				p.Set("pos2", new Vector3(0, 9, 0));
				p.Set("stage", 0);
				p.Set("stage2", 0);
				p.Frames(300);
				// display 1 towards corner 1 at (525, 0), display 2 towards corner 11 at (0, -625)
				Vector3 pos1 = p.Get<Vector3>("pos1"), pos2 = p.Get<Vector3>("pos2");
				Assert.True(pos1.X > 0 && pos1.Z == 0);
				Assert.True(pos2.Z < 0 && pos2.X == 0);
			}
		}

		[Fact]
		public void AtACornerTheFlyThroughTakesTheNextStageAndBanksIntoTheTurn()
		{
			using (Program p = new Program())
			{
				// One unit short of each display's first corner. A 100 ms step passes it, and pos1
				// is expected to stop exactly on corner X 525.
				p.Set("pos1", new Vector3(524, 9, 0));
				p.Set("pos2", new Vector3(0, 9, -624));
				p.Set("stage", 0);
				p.Set("stage2", 0);
				p.Call("updatePosAndRot", 100.0f);
				Assert.Equal(1, p.Get<int>("stage"));
				Assert.Equal(11, p.Get<int>("stage2"));
				Assert.Equal(525, p.Get<Vector3>("pos1").X);

				// 25 before corner 2, turning right from heading 0
				p.Set("pos1", new Vector3(525, 9, 500));
				p.Call("updatePosAndRot", 1.0f);
				float rot1 = p.Get<float>("rot1");
				Assert.True(rot1 > 0 && rot1 < Math.PI / 2, "rot1 " + rot1);
				Assert.True(p.Get<float>("bank1") < 0);

				// speeds change when their time is up
				float speed1 = p.Get<float>("speed1");
				p.Call("updatePosAndRot", 10001.0f);
				Assert.NotEqual(speed1, p.Get<float>("speed1"));
			}
		}

		[Fact]
		public void ManualKeysMoveTheCameraAndStopTheFlyThrough()
		{
			using (Program p = new Program())
			{
				p.Set("pos1", new Vector3(0, 9, 0));
				// A heading of -π/2 makes W move along +X: 5 units from 0. E then lifts Y from 9
				// to 14.
				p.Set("rot1", -(float)(Math.PI / 2));
				p.Key(Keys.W);
				Vector3 pos1 = p.Get<Vector3>("pos1");
				Assert.Equal(5, pos1.X, 4);
				Assert.Equal(0, pos1.Z, 4);
				Assert.False(p.Get<bool>("moving"));
				p.Key(Keys.E);
				Assert.Equal(14, p.Get<Vector3>("pos1").Y);
				p.Key(Keys.J);
				// Expected heading: -1.5708 + 5/π·0.04 ≈ -1.5708 + 0.0637.
				Assert.Equal(-Math.PI / 2 + 5 / Math.PI * 0.04, p.Get<float>("rot1"), 5);
				Matrix view = p.Get<Matrix>("viewMatrix1");
				p.Key(Keys.F);
				Vector3 ahead = Vector3.TransformCoordinate(new Vector3(0, 0, 1), p.Get<Matrix>("viewMatrix1"));
				Assert.NotEqual(Vector3.TransformCoordinate(new Vector3(0, 0, 1), view).Y, ahead.Y);
				pos1 = p.Get<Vector3>("pos1");
				// A manual key clears moving, so frames alone must not move the camera.
				p.Frames(100);
				Assert.Equal(pos1, p.Get<Vector3>("pos1"));
			}
		}

		static string Technique(int projection)
		{
			return projection == 0 ? "RenderSceneWithTexture1Light" : projection == 1 ? "NLSphericalWithTexture" : "NLProjectWithTexture";
		}

		[Fact]
		public void ProjectionKeysChooseTheProjectionOnBothDisplays()
		{
			using (Program p = new Program())
			{
				Keys[] digits = { Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6, Keys.D7, Keys.D8, Keys.D9, Keys.D0 };
				// D1 to D0 choose 0 to 9. Each following Back steps on and wraps after 15: presses
				// 10–15 give 10–15, and presses 16–25 give 0–9.
				for (int i = 0; i < 26; i++)
				{
					int projection = i < 10 ? i : i % 16;
					p.Key(i < 10 ? digits[i] : Keys.Back);
					Assert.Equal(projection, p.Get<int>("projType1"));
					Assert.Equal(projection, p.Get<int>("projType2"));
					Assert.Equal(Technique(projection), p.Get<Effect>("effect1").Technique);
					Assert.Equal(Technique(projection), p.Get<Effect>("effect2").Technique);
					p.renderFrame();
				}
			}
		}

		[Fact]
		public void ABendProjectionSetsItsBendPointsIntoBothEffects()
		{
			using (Program p = new Program())
			{
				p.Key(Keys.D0);	// projection 9: bend 5
				float[,] bends = p.Get<float[,]>("bends");
				for (int i = 0; i < 12; i++)
				{
					// Row 5 holds 12 points as 24 floats. Point i goes to p_s(i/4+1)p(i%4), so i =
					// 6 is p_s2p2 from bends[5, 12..13].
					float[] point = { bends[5, i * 2], bends[5, i * 2 + 1] };
					string name = "p_s" + (i / 4 + 1) + "p" + i % 4;
					Assert.Equal(point, p.Get<Effect>("effect1").GetValueFloatArray(name, 2));
					Assert.Equal(point, p.Get<Effect>("effect2").GetValueFloatArray(name, 2));
				}
			}
		}

		[Fact]
		public void AClickStepsDisplay1AndJumpsDisplay2ShowingBlackForAMoment()
		{
			using (Program p = new Program())
			{
				p.Key(Keys.D1);
				p.renderFrame();
				p.ClickMouse();
				Assert.Equal(1, p.Get<int>("projType1"));
				Assert.NotEqual(0, p.Get<int>("projType2"));
				p.renderFrame();
				Program.AssertColour(Color.Black, p.ShownColour());
				p.Frames(300);
				Program.AssertColour(Red, p.ShownColour());
			}
		}

		[Fact]
		public void Projections2And3SwingTheirBendPointsEveryFrame()
		{
			using (Program p = new Program())
			{
				foreach (Keys key in new Keys[] { Keys.D3, Keys.D4 })
				{
					p.Key(key);
					float[] before1 = p.Get<Effect>("effect1").GetValueFloatArray("p_s3p0", 2);
					float[] before2 = p.Get<Effect>("effect2").GetValueFloatArray("p_s3p0", 2);
					p.renderFrame();
					Assert.NotEqual(before1, p.Get<Effect>("effect1").GetValueFloatArray("p_s3p0", 2));
					Assert.NotEqual(before2, p.Get<Effect>("effect2").GetValueFloatArray("p_s3p0", 2));
				}
			}
		}

		[Fact]
		public void PSaves400FramesOfDisplay1WhileTheCameraMoves()
		{
			using (Program p = new Program())
			{
				int n = p.Get<int>("captureCounter");
				Vector3 pos1 = p.Get<Vector3>("pos1");
				p.Key(Keys.P);
				p.renderFrame();
				Assert.NotEqual(pos1, p.Get<Vector3>("pos1"));
				// All 400 captures must exist after a single renderFrame. They are deleted so the
				// next run starts clean.
				Program.AssertColour(Red, Program.Centre("screen_" + n + "_399.jpg"));
				for (int i = 0; i < 400; i++)
				{
					string file = "screen_" + n + "_" + i.ToString("000") + ".jpg";
					Assert.True(File.Exists(file), file);
					File.Delete(file);
				}
			}
		}

		[Fact]
		public void TabPrintsThePosition()
		{
			using (Program p = new Program())
			{
				TextWriter console = Console.Out;
				StringWriter printed = new StringWriter();
				Console.SetOut(printed);
				p.Set("pos1", new Vector3(1.5f, 9, -2));
				p.Set("rot1", 0.25f);
				p.Key(Keys.Tab);
				Console.SetOut(console);
				// Exact console format, including "+ " before the rotation.
				Assert.Equal("Pos is 1.5, 9, -2 - Rot is + 0.25" + Environment.NewLine, printed.ToString());
			}
		}

		[Fact]
		public void NumericPadPlusAndMinusChangeDisplay1sSpeed()
		{
			using (Program p = new Program())
			{
				float speed1 = p.Get<float>("speed1");
				p.Key(Keys.Add);
				Assert.Equal(speed1 + 0.2f, p.Get<float>("speed1"));
				p.Key(Keys.Subtract);
				p.Key(Keys.Subtract);
				// Two Subtracts after one Add leave -0.2 net, compared to 5 digits because 0.2
				// isn't exact in float.
				Assert.Equal(speed1 - 0.2f, p.Get<float>("speed1"), 5);
			}
		}

		[Fact]
		public void EscapeReleasesTheEffectModelsAndDeviceAndCloses()
		{
			// Not in a using block, because Escape itself must dispose the form.
			Program p = new Program();
			p.renderFrame();
			Effect effect1 = p.Get<Effect>("effect1");
			Device device1 = p.Get<Device>("device1");
			Model world1 = p.Get<Model>("world1"), world2 = p.Get<Model>("world2");
			p.Key(Keys.Escape);
			Assert.True(effect1.Disposed);
			Assert.True(device1.Disposed);
			// A null mesh shows Model.Dispose ran on both worlds.
			Assert.Null(world1.mesh);
			Assert.Null(world2.mesh);
			Assert.True(p.IsDisposed);
		}

		[Fact]
		public void ASecondScreenGivesDisplay2ItsOwnDeviceEffectModelsAndBanners()
		{
			// Needs a machine with exactly two screens.
			Assert.Equal(2, Screen.AllScreens.Length);
			using (Program p = new Program())
			{
				p.renderFrame();
				Device device2 = p.Get<Device>("device2");
				Assert.NotSame(p.Get<Device>("device1"), device2);
				Assert.NotSame(p.Get<Effect>("effect1"), p.Get<Effect>("effect2"));
				// Each display's models, banners and signs must be created on its own device, not
				// on device1.
				Assert.Same(device2, p.Get<Model>("world2").device);
				Assert.Same(device2, p.Get<Model>("sky2").device);
				Assert.Same(device2, p.Get<Mesh>("bannern2").Device);
				Assert.Same(device2, p.Get<Mesh>("bannerw2").Device);
				Assert.All(p.Get<Texture[]>("signs2"), t => Assert.Same(device2, t.Device));
			}
		}
	}
}
