/*
 * Shows a box in a WPF 3D viewport, with an image on each face and an optional floor quad used as
 * a shadow, and lets the user reset, save, load and export that scene. The public fields hold
 * every setting. WindowLoaded calls NewProject, which runs ResetScene, CreateGeometries,
 * PrepareMaterials and CreateScene in that order: materials need the face models, and the scene
 * needs the box group. LoadFile and NewProject rebuild the viewport and then refresh the
 * properties window if it is open. RefreshScene reapplies camera and transforms to the existing
 * viewport without rebuilding it.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Path = System.IO.Path;
using System.Diagnostics;

namespace SoftwareBox {
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window {

		#region Properties

		// 3D Code ////////////////////////////////////////////

		private Viewport3D mainViewport;
		private ModelVisual3D mainMV;
		/// <summary>
		/// Scale-then-rotate group for the box; replaced on every CreateScene or RefreshScene call.
		/// </summary>
		private Transform3DGroup boxTr;
		/// <summary>
		/// Transform group for the shadow floor, which uses its own scale but the same rotation as
		/// the box.
		/// </summary>
		private Transform3DGroup bottomTr;
		private Model3DGroup scene;
		private Model3DGroup softwareBox;
		private PerspectiveCamera sceneCamera;
		private PointLight ptLight1;
		private PointLight ptLight2;
		private PointLight ptLight3;
		private PointLight ptLight4;
		private GeometryModel3D SecondSideFace;
		private GeometryModel3D SideFace;
		private GeometryModel3D BottomFace;
		private GeometryModel3D FrontFace;
		private GeometryModel3D TopFace;
		private GeometryModel3D SecondFrontFace;
		/// <summary>
		/// Decoded face images, filled by UpdateImageSource from the path fields below; null when a
		/// path has an extension RetreiveImageSource does not handle.
		/// </summary>
		public ImageSource imgFrontSrc;
		public ImageSource imgSideSrc;
		public ImageSource imgTopSrc;
		public ImageSource imgBottomSrc;
		private ImageBrush imgFrontBrush;
		private ImageBrush imgSideBrush;
		private ImageBrush imgTopBrush;
		private ImageBrush imgBottomBrush;
		/// <summary>
		/// Folder of the running assembly, used as the base for default image paths; empty until
		/// WindowLoaded sets it.
		/// </summary>
		private string startfolder = "";

		// Properties to work with
		public double angleOfRotation;
		/// <summary>
		/// Camera position components; CreateScene and RefreshScene use their negation as look
		/// direction, so the camera always aims at the origin.
		/// </summary>
		public double viewDistance;
		public double viewHorizontalShift;
		public double viewHeight;
		public double scaleX;
		public double scaleY;
		public double scaleZ;
		/// <summary>
		/// Image file paths; an empty string means the default image beside the program.
		/// </summary>
		public string imgFront;
		public string imgSide;
		public string imgTop;
		public string imgBottom;
		/// <summary>
		/// Point light positions in scene units; light 4 is not written by SaveFile or read by
		/// LoadFile, so it keeps its current value across save and load.
		/// </summary>
		public double ptLight1PosX;
		public double ptLight1PosY;
		public double ptLight1PosZ;
		public double ptLight2PosX;
		public double ptLight2PosY;
		public double ptLight2PosZ;
		public double ptLight3PosX;
		public double ptLight3PosY;
		public double ptLight3PosZ;
		public double ptLight4PosX;
		public double ptLight4PosY;
		public double ptLight4PosZ;
		/// <summary>
		/// Quadratic attenuation factors handed straight to each PointLight.
		/// </summary>
		public double ptLight1Att;
		public double ptLight2Att;
		public double ptLight3Att;
		public double ptLight4Att;
		/// <summary>
		/// Decides whether BottomFace, the shadow floor, is part of the scene.
		/// </summary>
		public bool includeShadows;

		// Output properties
		public int ImgWidth = 400;
		/// <summary>
		/// Export size in pixels, kept between exports as the dialog's starting value.
		/// </summary>
		public int ImgHeight = 400;

		// UI
		private Window3 PropDlg;

		#endregion Properties

		#region Methods

		/// <summary>
		/// Default settings; the empty image paths are later replaced by UpdateImageSource, so
		/// ResetScene alone does not load images.
		/// </summary>
		public void ResetScene() {
			angleOfRotation = 19;
			viewDistance = 6;
			viewHorizontalShift = 1;
			viewHeight = 0.2;
			scaleX = 0.5;
			scaleY = 1.5;
			scaleZ = 1.2;
			imgFront = "";
			imgSide = "";
			imgTop = "";
			imgBottom = "";
			ptLight1PosX = 3;
			ptLight1PosY = 0.7;
			ptLight1PosZ = -1;
			ptLight1Att = 0.02;
			ptLight2PosX = 3;
			ptLight2PosY = 0.7;
			ptLight2PosZ = 3;
			ptLight2Att = 0.01;
			ptLight3PosX = 0;
			ptLight3PosY = 7;
			ptLight3PosZ = 0;
			ptLight3Att = 0.02;
			ptLight4PosX = 0;
			ptLight4PosY = 2;
			ptLight4PosZ = 0;
			ptLight4Att = 0.000002;
			includeShadows = true;
		}

		public Window1() {

			this.InitializeComponent();

			// Vertical gradient from white at the top to light gray at the bottom of the menu bar.
			mainMenuBar.Background = new LinearGradientBrush(Colors.White, Colors.LightGray, new Point(0.5, 0), new Point(0.5, 1));

			this.Closing += new System.ComponentModel.CancelEventHandler(Window1_Closing);
		}

		/// <summary>
		/// Closes the properties window together with the main window so it does not stay open
		/// after the main window closes.
		/// </summary>
		private void Window1_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			if (PropDlg != null) {
				PropDlg.Hide();
				PropDlg.Close();
			}
		}

		private void DoProperties(object sender, RoutedEventArgs args) {
			MakeActivateProperties();
		}

		/// <summary>
		/// Creates the properties window when none is open and reuses it; each call moves it to sit
		/// flush against the right edge of the main window.
		/// </summary>
		private void MakeActivateProperties() {
			if (PropDlg == null) {
				PropDlg = new Window3();
				PropDlg.parentWindow = this;
				// A window closed from its title bar cannot be shown again, so the next call makes
				// a new one.
				PropDlg.Closed += (s, e) => PropDlg = null;
			}
			// Places the dialog's left edge on the main window's right edge, e.g. Left 100 and
			// Width 600 give 700.
			PropDlg.Left = this.Width + this.Left;
			PropDlg.Top = this.Top;
			PropDlg.Show();
		}

		private void Clear(object sender, RoutedEventArgs args) {
			// Remove all child elements of the current scene
			NewProject();
		}

		private void Exit(object sender, RoutedEventArgs args) {
			this.Close();
		}

		/// <summary>
		/// Matches elements by name at any depth; names it does not know are skipped, and settings
		/// missing from the file keep their current values. imgBottom and light 4 are never read
		/// here.
		/// </summary>
		private void LoadFile(object sender, RoutedEventArgs args) {
			FileDialog fdlg = new OpenFileDialog();
			fdlg.Filter = "Ixberio Software Box Project Files (*.boxprj)|*.boxprj";
			bool? result = fdlg.ShowDialog();
			if (result == true) {
				string filename = fdlg.FileName;
				FileStream file = File.Open(filename, FileMode.Open);
				XmlReader reader = XmlReader.Create(file);
				while (reader.Read()) {
					if (reader.Name == "angleOfRotation") {
						angleOfRotation = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "viewDistance") {
						viewDistance = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "viewHorizontalShift") {
						viewHorizontalShift = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "viewHeight") {
						viewHeight = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "scaleX") {
						scaleX = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "scaleY") {
						scaleY = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "scaleZ") {
						scaleZ = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "imgFront") {
						imgFront = reader.ReadElementContentAsString();
					} else if (reader.Name == "imgSide") {
						imgSide = reader.ReadElementContentAsString();
					} else if (reader.Name == "imgTop") {
						imgTop = reader.ReadElementContentAsString();
					} else if (reader.Name == "ptLight1PosX") {
						ptLight1PosX = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight1PosY") {
						ptLight1PosY = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight1PosZ") {
						ptLight1PosZ = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight2PosX") {
						ptLight2PosX = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight2PosY") {
						ptLight2PosY = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight2PosZ") {
						ptLight2PosZ = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight3PosX") {
						ptLight3PosX = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight3PosY") {
						ptLight3PosY = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight3PosZ") {
						ptLight3PosZ = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight1Att") {
						ptLight1Att = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight2Att") {
						ptLight2Att = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "ptLight3Att") {
						ptLight3Att = reader.ReadElementContentAsDouble();
					} else if (reader.Name == "includeShadows") {
						includeShadows = reader.ReadElementContentAsBoolean();
					}
				}
				// The reader is closed before the stream it was created on.
				reader.Close();
				file.Close();
				// Materials are rebuilt from the loaded paths on the existing face models, since
				// CreateGeometries is not called here; then the old viewport is removed before
				// CreateScene adds a new one.
				PrepareMaterials();
				workPanel.Children.Remove(mainViewport);
				CreateScene();
				if (PropDlg != null) {
					PropDlg.UpdateUIFromScene();
				}
			}
		}

		/// <summary>
		/// Modal, so the main window waits until the box closes.
		/// </summary>
		private void DoAbout(object sender, RoutedEventArgs args) {
			AboutBox1 abDlg = new AboutBox1();
			abDlg.ShowDialog();
		}

		private void DoWebsite(object sender, RoutedEventArgs args) {
			// Hands the address to the shell, which opens it in the default browser.
			System.Diagnostics.Process.Start("http://www.product-site.example");
		}

		/// <summary>
		/// Writes one element per setting inside a IxberioSoftwareBox root, with newlines between
		/// them so the file reads line by line. The element names must match the names LoadFile
		/// checks.
		/// </summary>
		private void SaveFile(object sender, RoutedEventArgs args) {
			FileDialog fdlg = new SaveFileDialog();
			fdlg.Filter = "Ixberio Software Box Project Files (*.boxprj)|*.boxprj";
			bool? result = fdlg.ShowDialog();
			if (result == true) {
				string filename = fdlg.FileName;
				// FileMode.Create truncates an existing file before writing.
				FileStream file = File.Open(filename, FileMode.Create);
				XmlWriter writer = XmlWriter.Create(file);
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("IxberioSoftwareBox");
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("angleOfRotation");
				writer.WriteValue(angleOfRotation);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("viewDistance");
				writer.WriteValue(viewDistance);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("viewHorizontalShift");
				writer.WriteValue(viewHorizontalShift);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("viewHeight");
				writer.WriteValue(viewHeight);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("scaleX");
				writer.WriteValue(scaleX);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("scaleY");
				writer.WriteValue(scaleY);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("scaleZ");
				writer.WriteValue(scaleZ);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("imgFront");
				writer.WriteValue(imgFront);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("imgSide");
				writer.WriteValue(imgSide);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("imgTop");
				writer.WriteValue(imgTop);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight1PosX");
				writer.WriteValue(ptLight1PosX);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight1PosY");
				writer.WriteValue(ptLight1PosY);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight1PosZ");
				writer.WriteValue(ptLight1PosZ);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight2PosX");
				writer.WriteValue(ptLight2PosX);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight2PosY");
				writer.WriteValue(ptLight2PosY);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight2PosZ");
				writer.WriteValue(ptLight2PosZ);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight3PosX");
				writer.WriteValue(ptLight3PosX);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight3PosY");
				writer.WriteValue(ptLight3PosY);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight3PosZ");
				writer.WriteValue(ptLight3PosZ);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight1Att");
				writer.WriteValue(ptLight1Att);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight2Att");
				writer.WriteValue(ptLight2Att);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("ptLight3Att");
				writer.WriteValue(ptLight3Att);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteStartElement("includeShadows");
				writer.WriteValue(includeShadows);
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);

				// Closes the root element opened above.
				writer.WriteEndElement();
				writer.WriteWhitespace(Environment.NewLine);
				writer.WriteWhitespace(Environment.NewLine);
				// Closing the writer first flushes its buffered output into the stream.
				writer.Close();
				file.Close();
			}
		}

		/// <summary>
		/// Asks for the size first; cancelling that dialog returns before any file dialog and
		/// leaves the stored size unchanged.
		/// </summary>
		private void CreateImage(object sender, RoutedEventArgs args) {
			ImageSizeDlg dlg = new ImageSizeDlg();
			dlg.ImgWidth = ImgWidth;
			dlg.ImgHeight = ImgHeight;
			dlg.ShowDialog();
			if (dlg.returnValue) {
				ImgWidth = dlg.ImgWidth;
				ImgHeight = dlg.ImgHeight;
			} else {
				return;
			}
			string filename = "";
			string extension = "png";
			int i = 0;
			FileDialog fdlg = new SaveFileDialog();
			fdlg.Filter = "PNG Files (*.png)|*.png|JPEG Files (*.jpg)|*.jpg|TIFF Files (*.tif)|*.tif|GIF Files (*.gif)|*.gif|BMP Files (*.bmp)|*.bmp";

			bool? result = fdlg.ShowDialog();
			if (result == true) {
				filename = fdlg.FileName;
				// FilterIndex is 1-based and follows the order of the filter string: 1 PNG, 2
				// JPEG, 3 TIFF, 4 GIF, 5 BMP.
				i = fdlg.FilterIndex;
				if (i == 1) {
					// The extension is lowered before comparing, so "box.PNG" is kept as is, while
					// "box" or "box.jpeg" under the PNG filter get ".png" appended.
					extension = Path.GetExtension(filename);
					extension = extension.ToLower();
					if (extension != ".png") {
						filename += ".png";
					}
					// File.Create overwrites an existing file of the same name.
					FileStream outstream = File.Create(filename);
					PngBitmapEncoder encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(GetRenderImage()));
					encoder.Save(outstream);
					outstream.Close();
				} else if (i == 2) {
					extension = Path.GetExtension(filename);
					extension = extension.ToLower();
					if (extension != ".jpg") {
						filename += ".jpg";
					}
					FileStream outstream = File.Create(filename);
					JpegBitmapEncoder encoder = new JpegBitmapEncoder();
					// JPEG quality on the encoder's 1 to 100 scale.
					encoder.QualityLevel = 90;
					encoder.Frames.Add(BitmapFrame.Create(GetRenderImage()));
					encoder.Save(outstream);
					outstream.Close();
				} else if (i == 3) {
					extension = Path.GetExtension(filename);
					extension = extension.ToLower();
					if (extension != ".tif") {
						filename += ".tif";
					}
					FileStream outstream = File.Create(filename);
					TiffBitmapEncoder encoder = new TiffBitmapEncoder();
					// ZIP compression for the TIFF output, which is lossless.
					encoder.Compression = TiffCompressOption.Zip;
					encoder.Frames.Add(BitmapFrame.Create(GetRenderImage()));
					encoder.Save(outstream);
					outstream.Close();
				} else if (i == 4) {
					extension = Path.GetExtension(filename);
					extension = extension.ToLower();
					if (extension != ".gif") {
						filename += ".gif";
					}
					FileStream outstream = File.Create(filename);
					GifBitmapEncoder encoder = new GifBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(GetRenderImage()));
					encoder.Save(outstream);
					outstream.Close();
				} else if (i == 5) {
					extension = Path.GetExtension(filename);
					extension = extension.ToLower();
					if (extension != ".bmp") {
						filename += ".bmp";
					}
					FileStream outstream = File.Create(filename);
					BmpBitmapEncoder encoder = new BmpBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(GetRenderImage()));
					encoder.Save(outstream);
					outstream.Close();
				}
			}
		}

		/// <summary>
		/// startfolder must be set before NewProject, because UpdateImageSource builds the default
		/// image paths from it.
		/// </summary>
		private void WindowLoaded(object sender, EventArgs e) {
			// Get current directory
			startfolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			NewProject();
		}

		private void NewProject() {
			// On first load the panel is empty and there is nothing to remove; later calls drop
			// the previous viewport so two do not stack.
			if (workPanel.Children.Count > 0) {
				workPanel.Children.Remove(mainViewport);
			}
			// ResetScene clears the image paths, CreateGeometries makes fresh face models,
			// PrepareMaterials dresses them and CreateScene puts them into a new viewport; this
			// order is required.
			ResetScene();
			CreateGeometries();
			PrepareMaterials();
			CreateScene();
			if (PropDlg != null) {
				PropDlg.UpdateUIFromScene();
			}
		}

		/// <summary>
		/// Updates camera, transforms and shadow on the current viewport; light positions and
		/// attenuation are not touched here, so changes to them take effect only through
		/// CreateScene.
		/// </summary>
		public void RefreshScene() {
			// Prepare rotation and scaling transforms
			RotateTransform3D rt = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), angleOfRotation));
			ScaleTransform3D st = new ScaleTransform3D(scaleX, scaleY, scaleZ);
			// The floor is stretched 4 times in X and Z, with the box's Y scale, and is rotated
			// with the box so the shadow turns with it.
			ScaleTransform3D stBottom = new ScaleTransform3D(4, scaleY, 4);

			// Update the camera
			sceneCamera = new PerspectiveCamera();
			sceneCamera.FieldOfView = 45;
			// With the defaults, position (6, 0.2, 1) and look direction (-6, -0.2, -1) point the
			// camera straight at the origin.
			sceneCamera.Position = new Point3D(viewDistance, viewHeight, viewHorizontalShift);
			sceneCamera.UpDirection = new Vector3D(0, 1, 0);
			sceneCamera.LookDirection = new Vector3D(-viewDistance, -viewHeight, -viewHorizontalShift);
			mainViewport.Camera = sceneCamera;

			// Add to scene
			boxTr = new Transform3DGroup();
			bottomTr = new Transform3DGroup();
			// Scale and rotate
			boxTr.Children.Add(st);
			boxTr.Children.Add(rt);
			bottomTr.Children.Add(stBottom);
			bottomTr.Children.Add(rt);
			softwareBox.Transform = boxTr;
			BottomFace.Transform = bottomTr;

			if (includeShadows) {
				// The Contains check keeps repeated refreshes from adding the floor twice.
				if (!scene.Children.Contains(BottomFace)) {
					scene.Children.Add(BottomFace);
				}
			} else {
				scene.Children.Remove(BottomFace);
			}

			// Refresh
			mainViewport.InvalidateVisual();
		}

		/// <summary>
		/// The window is resized to the export size so the viewport lays out at that size, then
		/// restored once both renders are done.
		/// </summary>
		private RenderTargetBitmap GetRenderImage() {
			// Change size
			double oldwidth = mainWindow.Width;
			double oldheight = mainWindow.Height;
			mainWindow.Width = ImgWidth;
			mainWindow.Height = ImgHeight;
			// Lay out at the new size before rendering
			mainWindow.UpdateLayout();

			Size size = new Size(mainWindow.Width, mainWindow.Height);

			// At 96 DPI one layout unit is one pixel, so the bitmap matches ImgWidth by ImgHeight.
			RenderTargetBitmap bmp = new RenderTargetBitmap((Int32)size.Width, (Int32)size.Height, 96, 96, PixelFormats.Pbgra32);

			// create the visual to render
			DrawingVisual dv = new DrawingVisual();
			DrawingContext dvContext = dv.RenderOpen();
			// The bitmap starts transparent; painting the window background first leaves it in the
			// areas the box does not cover.
			dvContext.DrawRectangle(mainWindow.Background, null, new Rect(new Point(0, 0), new Size(size.Width, size.Height)));
			dvContext.Close();
			bmp.Render(dv);

			// render the tool into the bitmap
			bmp.Render(mainViewport);

			// Change back
			mainWindow.Width = oldwidth;
			mainWindow.Height = oldheight;
			return bmp;
		}

		/// <summary>
		/// Meshes come from application resources by key, and the cast fails if a key holds
		/// something else. BottomFace stays out of softwareBox because it has its own transform and
		/// enters the scene only when shadows are on.
		/// </summary>
		private void CreateGeometries() {
			// Create 3D stuff
			SecondSideFace = new GeometryModel3D();
			SideFace = new GeometryModel3D();
			BottomFace = new GeometryModel3D();
			FrontFace = new GeometryModel3D();
			TopFace = new GeometryModel3D();
			SecondFrontFace = new GeometryModel3D();

			SideFace.Geometry = (MeshGeometry3D)System.Windows.Application.Current.Resources["SideFace"];
			SecondFrontFace.Geometry = (MeshGeometry3D)System.Windows.Application.Current.Resources["SecondFrontFace"];
			SecondSideFace.Geometry = (MeshGeometry3D)System.Windows.Application.Current.Resources["SecondSideFace"];
			BottomFace.Geometry = (MeshGeometry3D)System.Windows.Application.Current.Resources["BottomFace"];
			FrontFace.Geometry = (MeshGeometry3D)System.Windows.Application.Current.Resources["FrontFace"];
			TopFace.Geometry = (MeshGeometry3D)System.Windows.Application.Current.Resources["TopFace"];

			softwareBox = new Model3DGroup();
			softwareBox.Children.Add(SecondSideFace);
			softwareBox.Children.Add(SideFace);
			softwareBox.Children.Add(FrontFace);
			softwareBox.Children.Add(TopFace);
			softwareBox.Children.Add(SecondFrontFace);
		}

		/// <summary>
		/// Builds a new viewport every call; callers remove the previous one from workPanel first,
		/// as NewProject and LoadFile do.
		/// </summary>
		private void CreateScene() {
			mainViewport = new Viewport3D();
			// Prepare rotation and scaling transforms
			RotateTransform3D rt = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), angleOfRotation));
			ScaleTransform3D st = new ScaleTransform3D(scaleX, scaleY, scaleZ);
			ScaleTransform3D stBottom = new ScaleTransform3D(4, scaleY, 4);

			// Prepare the camera
			sceneCamera = new PerspectiveCamera();
			sceneCamera.FieldOfView = 45;
			sceneCamera.Position = new Point3D(viewDistance, viewHeight, viewHorizontalShift);
			sceneCamera.UpDirection = new Vector3D(0, 1, 0);
			sceneCamera.LookDirection = new Vector3D(-viewDistance, -viewHeight, -viewHorizontalShift);
			mainViewport.Camera = sceneCamera;

			// Add to workPanel/scene
			boxTr = new Transform3DGroup();
			bottomTr = new Transform3DGroup();
			bottomTr.Children.Add(stBottom);
			bottomTr.Children.Add(rt);
			// Scale and rotate
			boxTr.Children.Add(st);
			boxTr.Children.Add(rt);
			softwareBox.Transform = boxTr;
			BottomFace.Transform = bottomTr;

			// Lightsource(s)
			ptLight1 = new PointLight();
			ptLight2 = new PointLight();
			ptLight3 = new PointLight();
			ptLight4 = new PointLight();
			ptLight1.Position = new Point3D(viewDistance - 3, viewHeight + 0.5, viewHorizontalShift - 2);
			ptLight2.Position = new Point3D(viewDistance - 3, viewHeight + 0.5, viewHorizontalShift + 2);
			ptLight1.Position = new Point3D(ptLight1PosX, ptLight1PosY, ptLight1PosZ);
			ptLight2.Position = new Point3D(ptLight2PosX, ptLight2PosY, ptLight2PosZ);
			ptLight3.Position = new Point3D(ptLight3PosX, ptLight3PosY, ptLight3PosZ);
			ptLight4.Position = new Point3D(ptLight4PosX, ptLight4PosY, ptLight4PosZ);
			ptLight1.Color = Colors.White;
			ptLight2.Color = Colors.White;
			ptLight3.Color = Colors.White;
			ptLight4.Color = Colors.White;
			// WPF point lights divide intensity by constant + linear·d + quadratic·d², with
			// defaults 1 and 0, so light 3 at height 7 with 0.02 reaches the origin at 1/(1 +
			// 0.98) ≈ 0.5 of full strength.
			ptLight1.QuadraticAttenuation = ptLight1Att;
			ptLight2.QuadraticAttenuation = ptLight2Att;
			ptLight3.QuadraticAttenuation = ptLight3Att;
			ptLight4.QuadraticAttenuation = ptLight4Att;

			// Add to scene
			scene = new Model3DGroup();

			// The box group, the four lights and, with shadows on, the floor all share this one
			// group, which RefreshScene later edits.
			scene.Children.Add(softwareBox);
			scene.Children.Add(ptLight1);
			scene.Children.Add(ptLight2);
			scene.Children.Add(ptLight3);
			scene.Children.Add(ptLight4);
			if (includeShadows) {
				scene.Children.Add(BottomFace);
			}

			// The model group is wrapped in a visual, and the viewport is put into workPanel so it
			// appears on screen.
			mainMV = new ModelVisual3D();
			mainMV.Content = scene;
			mainViewport.Children.Add(mainMV);
			workPanel.Children.Add(mainViewport);
		}

		/// <summary>
		/// Replaces the materials on the current face models. The front and back faces share one
		/// brush, as do both side faces, so each pair always shows the same image.
		/// </summary>
		public void PrepareMaterials() {
			UpdateImageSource();
			imgFrontBrush = new ImageBrush();
			imgSideBrush = new ImageBrush();
			imgTopBrush = new ImageBrush();
			imgBottomBrush = new ImageBrush();
			imgFrontBrush.ImageSource = imgFrontSrc;
			imgSideBrush.ImageSource = imgSideSrc;
			imgTopBrush.ImageSource = imgTopSrc;
			imgBottomBrush.ImageSource = imgBottomSrc;
			DiffuseMaterial dmFRONT = new DiffuseMaterial(imgFrontBrush);
			DiffuseMaterial dmFRONTBACK = new DiffuseMaterial(imgFrontBrush);
			DiffuseMaterial dmTOP = new DiffuseMaterial(imgTopBrush);
			DiffuseMaterial dmBOTTOM = new DiffuseMaterial(imgBottomBrush);
			DiffuseMaterial dmSIDE = new DiffuseMaterial(imgSideBrush);
			DiffuseMaterial dmSIDEBACK = new DiffuseMaterial(imgSideBrush);
			FrontFace.Material = dmFRONT;
			SecondFrontFace.Material = dmFRONTBACK;
			SideFace.Material = dmSIDEBACK;
			SecondSideFace.Material = dmSIDE;
			TopFace.Material = dmTOP;
			BottomFace.Material = dmBOTTOM;
		}

		/// <summary>
		/// An empty path is replaced by a default file beside the program, and that full path is
		/// written back into the field, so a later save records it.
		/// </summary>
		public void UpdateImageSource() {
			if (imgFront == "") imgFront = this.startfolder + "\\front.jpg";
			if (imgSide == "") imgSide = this.startfolder + "\\side.jpg";
			if (imgTop == "") imgTop = this.startfolder + "\\top.jpg";
			if (imgBottom == "") imgBottom = this.startfolder + "\\shadow.jpg";
			imgFrontSrc = RetreiveImageSource(imgFront);
			imgSideSrc = RetreiveImageSource(imgSide);
			imgTopSrc = RetreiveImageSource(imgTop);
			imgBottomSrc = RetreiveImageSource(imgBottom);
		}

		/// <summary>
		/// Chooses the decoder by extension, ignoring case, and returns the first frame. Only .bmp,
		/// .jpg, .gif and .png are handled; any other extension, such as .jpeg or .tif, returns
		/// null and leaves that face's brush without an image.
		/// </summary>
		public static ImageSource RetreiveImageSource(string fileName) {
			ImageSource imgsrc = null;

			if (Path.GetExtension(fileName).ToLower().Equals(".bmp")) {
				// Bmp
				Uri uri = new Uri(fileName, UriKind.RelativeOrAbsolute);
				var decoder = new BmpBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
				imgsrc = decoder.Frames[0];
			} else if (Path.GetExtension(fileName).ToLower().Equals(".jpg")) {
				// Jpeg
				Uri uri = new Uri(fileName, UriKind.RelativeOrAbsolute);
				var decoder = new JpegBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
				imgsrc = decoder.Frames[0];
			} else if (Path.GetExtension(fileName).ToLower().Equals(".gif")) {
				// Gif
				Uri uri = new Uri(fileName, UriKind.RelativeOrAbsolute);
				var decoder = new GifBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
				imgsrc = decoder.Frames[0];
			} else if (Path.GetExtension(fileName).ToLower().Equals(".png")) {
				// Png
				Uri uri = new Uri(fileName, UriKind.RelativeOrAbsolute);
				var decoder = new PngBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
				imgsrc = decoder.Frames[0];
			}
			return imgsrc;
		}
		#endregion Methods
	}
}
