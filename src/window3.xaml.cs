/*
 * Keeps the settings controls and the scene state held on the owning Window1 in step, in both
 * directions. InitUI copies scene fields into the sliders, text boxes and checkbox, and each
 * control handler writes its converted value back to parentWindow and calls RefreshScene. Slider
 * positions run 0 to 100 (rotation 0 to 360) and map linearly to scene units, with InitUI applying
 * the inverse mapping. parentWindow must be assigned before the window loads, since every handler
 * dereferences it. Clicking a face thumbnail opens a file dialog, stores the path and loaded image
 * on the parent, rebuilds materials and refreshes the thumbnails.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.IO;
using Microsoft.Win32;

namespace SoftwareBox
{
    /// <summary>
    /// Interaction logic for Window3.xaml
    /// </summary>
    public partial class Window3 : Window
    {
        /// <summary>
        /// Owner whose fields hold the scene state; this window keeps no copy of its own, so every
        /// read and write goes straight to it.
        /// </summary>
        public Window1 parentWindow;

        public Window3()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resyncs every control, including the face thumbnails, from the owner's current state; it
        /// runs on load and can also be called from outside.
        /// </summary>
        public void UpdateUIFromScene()
        {
            InitUI();
            RefreshUIImages();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so the same instance and its parentWindow link stay usable
            // and the window can be shown again.
            this.Hide();
        }

        private void reset_Click(object sender, RoutedEventArgs e)
        {
            // Order matters: the scene is reset first so InitUI reads the new values. Assigning
            // slider values there raises ValueChanged for each slider that moves, and each handler
            // writes back and redraws. The final RefreshScene still redraws when no control
            // changed value.
            parentWindow.ResetScene();
            parentWindow.PrepareMaterials();
            InitUI();
            RefreshUIImages();
            parentWindow.RefreshScene();
        }

        private void InitUI()
        {
            //Update UI from Scene
            sliderRotation.Value = parentWindow.angleOfRotation;
            // Inverse of the handlers' mappings, e.g. viewDistance 5.7 gives (5.7 - 2) * 10 = 37.
            // The Slider keeps Value within 0..100, so a scene value outside the mapped range is
            // shown at the slider's end.
            sliderViewdistance.Value = (parentWindow.viewDistance - 2) * 10;
            sliderViewShift.Value = (parentWindow.viewHorizontalShift + 10) * 5;
            sliderViewHeight.Value = parentWindow.viewHeight * 10;

            // Scale inverse: scale 1.0 gives (1.0 - 0.2) * 50 = 40.
            sliderSizeX.Value = (parentWindow.scaleX - 0.2) * 50;
            sliderSizeY.Value = (parentWindow.scaleY - 0.2) * 50;
            sliderSizeZ.Value = (parentWindow.scaleZ - 0.2) * 50;

            // Text boxes are filled from the scene values, not the sliders: rotation to whole
            // degrees, the rest to two decimals.
            textBoxRotation.Text = Math.Round(parentWindow.angleOfRotation, 0).ToString();
            textBoxViewdistance.Text = Math.Round(parentWindow.viewDistance, 2).ToString();
            textBoxViewShift.Text = Math.Round(parentWindow.viewHorizontalShift, 2).ToString();
            textBoxViewHeight.Text = Math.Round(parentWindow.viewHeight, 2).ToString();

            textBoxSizeX.Text = Math.Round(parentWindow.scaleX, 2).ToString();
            textBoxSizeY.Text = Math.Round(parentWindow.scaleY, 2).ToString();
            textBoxSizeZ.Text = Math.Round(parentWindow.scaleZ, 2).ToString();

            // Setting IsChecked raises Checked or Unchecked only when the state actually changes,
            // and that handler then redraws.
            checkBoxShadows.IsChecked = parentWindow.includeShadows;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUIFromScene();
        }


        private void RefreshUIImages()
        {
            imageTop.Source = parentWindow.imgTopSrc;
            imageSide.Source = parentWindow.imgSideSrc;
            imageFront.Source = parentWindow.imgFrontSrc;
        }


        private void sliderRotation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Rotation maps one to one, 0 to 360 degrees; the scene is redrawn before the
            // read-only text box is updated.
            parentWindow.angleOfRotation = sliderRotation.Value;
            parentWindow.RefreshScene();
            textBoxRotation.Text = Math.Round(parentWindow.angleOfRotation, 0).ToString();
        }

        private void sliderViewdistance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider 0..100 maps to distance 2..12; slider 37 gives 37 / 10 + 2 = 5.7.
            parentWindow.viewDistance = (sliderViewdistance.Value / 10) + 2;
            parentWindow.RefreshScene();
            textBoxViewdistance.Text = Math.Round(parentWindow.viewDistance, 2).ToString();
        }
        
        private void sliderViewShift_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider 0..100 maps to shift -10..10, centred at 50; slider 65 gives 65 / 5 - 10 = 3.
            parentWindow.viewHorizontalShift = (sliderViewShift.Value / 5) - 10;
            parentWindow.RefreshScene();
            textBoxViewShift.Text = Math.Round(parentWindow.viewHorizontalShift, 2).ToString();
        }

        private void sliderViewHeight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider 0..100 maps to height 0..10.
            parentWindow.viewHeight = (sliderViewHeight.Value / 10);
            parentWindow.RefreshScene();
            textBoxViewHeight.Text = Math.Round(parentWindow.viewHeight, 2).ToString();
        }

        private void TopMouseEnter(object sender, MouseEventArgs e)
        {
            // Shows a hand cursor over a clickable thumbnail, and the matching Leave handler
            // restores the arrow. The GroupBox frames are not hit-testable, so they do not block
            // these mouse events.
            this.Cursor = Cursors.Hand;
        }
        private void TopMouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void SideMouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
        private void SideMouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void FrontMouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
        private void FrontMouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }
        private void TopMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The face name must match one of the strings tested in UpdateTextures exactly.
            UpdateTextures("Top");
        }
        private void FrontMouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateTextures("Front");
        }
        private void SideMouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateTextures("Side");
        }

        private void checkBoxShadow_Checked(object sender, RoutedEventArgs e)
        {
            // Handles both Checked and Unchecked. IsChecked is a nullable bool, so a null state
            // counts as no shadows.
            if (checkBoxShadows.IsChecked == true)
            {
                parentWindow.includeShadows = true;
            }
            else
            {
                parentWindow.includeShadows = false;
            }
            parentWindow.RefreshScene();
        }

        private void UpdateTextures(string FaceStr)
        {
            // An empty result means no file was chosen, so nothing changes and no message is
            // shown.
            string imgStr = RetrieveImageString();
            if (imgStr != "")
            {
                ImageSource src = Window1.RetreiveImageSource(imgStr);
                // A null source means the chosen file could not be loaded, and the scene keeps its
                // previous images.
                if (src != null)
                {
                    //Update Image 
                    if (FaceStr == "Top")
                    {
                        // Both the loaded image and its file path are stored on the owner for this
                        // face.
                        parentWindow.imgTopSrc = src;
                        parentWindow.imgTop = imgStr;
                    }
                    if (FaceStr == "Side")
                    {
                        parentWindow.imgSideSrc = src;
                        parentWindow.imgSide = imgStr;
                    }
                    if (FaceStr == "Front")
                    {
                        parentWindow.imgFrontSrc = src;
                        parentWindow.imgFront = imgStr;
                    }

                    //Update textures on screen
                    parentWindow.PrepareMaterials();

                    //Update UI
                    RefreshUIImages();
                }
                else
                {
                    MessageBox.Show("Error Opening Image File", "note", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private string RetrieveImageString()
        {
            // Only the four listed extensions are offered. Returns the full path of the chosen
            // file, or an empty string when the dialog is cancelled.
            FileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "Image Files (*.png;*.jpg;*.gif;*.bmp)|*.png;*.jpg;*.gif;*.bmp";
            if (fileDialog.ShowDialog() == true)
            {
                return fileDialog.FileName;
            }
            return "";
        }

        private void sliderSizeX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider 0..100 maps to scale 0.2..2.2, so a side never shrinks to zero; slider 40
            // gives 40 / 50 + 0.2 = 1.0. Height and depth below use the same mapping.
            parentWindow.scaleX = (sliderSizeX.Value / 50) + 0.2;
            parentWindow.RefreshScene();
            textBoxSizeX.Text = Math.Round(parentWindow.scaleX, 2).ToString();
        }

        private void sliderSizeY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            parentWindow.scaleY = (sliderSizeY.Value / 50) + 0.2;
            parentWindow.RefreshScene();
            textBoxSizeY.Text = Math.Round(parentWindow.scaleY, 2).ToString();
        }

        private void sliderSizeZ_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            parentWindow.scaleZ = (sliderSizeZ.Value / 50) + 0.2;
            parentWindow.RefreshScene();
            textBoxSizeZ.Text = Math.Round(parentWindow.scaleZ, 2).ToString();
        }
    }
}
