/*
 * Shows up to six sensor tiles on one screen and keeps their order in one list, which is the only
 * state the layout is built from. Adding a sensor, removing one, or moving one forward or back
 * each edits that list and then calls calculateMessgroessenParameters. That method tears
 * GridMessgroessen down and rebuilds it from scratch: it sets rows and columns for the tile count,
 * places each tile, switches its move arrows on or off, and reparents the tiles. After every
 * rebuild SensorChangedEvent tells listeners that the set or order changed. A tile's settings
 * button is passed on as one event per sensor type.
 */
using FeelConsumerTool.UserControlls;
using FeelConsumerTool.UserControlls.UserInterfaces;
using MesstechnikCommunication;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FeelConsumerTool.UserControlls.UserInterfaces
{
    /// <summary>
    /// Interaktionslogik für UserControlScreen.xaml
    /// </summary>
    public partial class UserControlScreen : UserControl
    {
        /// <summary>
        /// Tiles in display order, with index 0 in the first layout slot at the top left. Every
        /// layout decision reads only this list's count and order, so editing it without calling
        /// calculateMessgroessenParameters leaves the screen out of step with the list.
        /// </summary>
        private List<UserControlScreenMessgroesse> Messgroessen;

        /// <summary>
        /// Raised at the end of each layout rebuild, so listeners hear about additions, removals
        /// and moves. A duplicate add that changes nothing does not raise it.
        /// </summary>
        public event EventHandler SensorChangedEvent;

        /// <summary>
        /// One event per sensor type for the tile settings buttons. A tile whose sensor matches
        /// none of the six types checked in the settings handler raises none of them.
        /// </summary>
        public event EventHandler btSettingVOCClicked;
        public event EventHandler btSettingHumidityClicked;
        public event EventHandler btSettingTemperatureClicked;
        public event EventHandler btSettingPressureClicked;
        public event EventHandler btSettingCo2Clicked;
        public event EventHandler btSettingFlowClicked;
        public UserControlScreen()
        {
            // Starts with an empty list and no layout pass, so labelNoSensor keeps its initial
            // visibility until the first add or rebuild.
            InitializeComponent();

            Messgroessen = new List<UserControlScreenMessgroesse>();
        }

        /// <summary>
        /// Adds a tile for the sensor at the end of the order unless a tile with an equal sensor
        /// (compared with ==) is already shown. A duplicate request returns without rebuilding or
        /// raising any event.
        /// </summary>
        public void addMessgroesse(MesstechnikCommunication.Sensor_List_t Sensor)
        {
            List<MesstechnikCommunication.Sensor_List_t> displayedSensors = getDisplayedSensors();
            bool sensorPresent = false;
            // The loop does not stop at the first match; the flag only records whether any match
            // was seen.
            foreach (MesstechnikCommunication.Sensor_List_t sensor in displayedSensors)
            {
                if (Sensor == sensor)
                {
                    sensorPresent = true;
                }
            }
            if (sensorPresent == false)
            {
                UserControlScreenMessgroesse userControlMessgroesse = new UserControlScreenMessgroesse(Sensor);
                // The same four handlers are attached here and to the replacement tiles created
                // when moving, so every tile on screen reacts the same way.
                userControlMessgroesse.PositionPlus += UserControlScreenMessgroesse_PositionPlus;
                userControlMessgroesse.PositionMinus += UserControlScreenMessgroesse_PositionMinus;
                userControlMessgroesse.btMinusClicked += UserControlScreenMessgroesse_btMinusClicked;
                userControlMessgroesse.btSettingClicked += UserControlScreenMessgroesse_btSettingClicked;
                Messgroessen.Add(userControlMessgroesse);
                // Appending and then rebuilding puts the new tile in the last layout slot. For
                // example, going from three to four tiles switches to the 2x2 grid with the new
                // tile at the bottom right.
                calculateMessgroessenParameters();
            }
        }

        /// <summary>
        /// Returns a new list of the shown sensors in display order, so callers may change it
        /// without touching the tiles.
        /// </summary>
        public List<MesstechnikCommunication.Sensor_List_t> getDisplayedSensors()
        {
            List<MesstechnikCommunication.Sensor_List_t> Sensoren = new List<MesstechnikCommunication.Sensor_List_t>();
            foreach (UserControlScreenMessgroesse Messgroesse in Messgroessen)
            {
                Sensoren.Add(Messgroesse.Sensor);
            }
            return Sensoren;
        }

        /// <summary>
        /// Rebuilds the whole layout from Messgroessen in three steps: define rows and columns for
        /// the count, set each tile's cell, span and arrow flags, then attach every tile to its
        /// container. Counts one to six have fixed layouts. Above six no branch matches, so no
        /// definitions are added and the tiles are attached with whatever row and column values
        /// they already carry.
        /// </summary>
        public void calculateMessgroessenParameters()
        {
            //Imagine the GridMessgroessen has grid. Now we have a grid in this grid. Thats grid_5
            Grid grid_5_1 = new Grid();
            // Both inner grids are created on every call but are used only when there are exactly
            // five tiles; in every other case they are dropped.
            Grid grid_5_2 = new Grid();

            // Clearing removes the tiles and any inner grids from the previous layout. Tiles that
            // sat in an old inner grid still have that grid as Parent, which is handled before
            // they are reattached below.
            GridMessgroessen.Children.Clear();
            GridMessgroessen.RowDefinitions.Clear();
            GridMessgroessen.ColumnDefinitions.Clear();
            // With one tile no definitions are added at all, and a Grid without definitions has a
            // single cell, so that tile fills the whole area.
            if (Messgroessen.Count == 2)
            {
                RowDefinition row1 = new RowDefinition();
                RowDefinition row2 = new RowDefinition();

                GridMessgroessen.RowDefinitions.Add(row1);
                GridMessgroessen.RowDefinitions.Add(row2);
            }
            else if (Messgroessen.Count == 3)
            {
                // Three tiles use a 2x2 grid; the third tile later spans both columns of the
                // bottom row.
                RowDefinition row1 = new RowDefinition();
                RowDefinition row2 = new RowDefinition();

                ColumnDefinition column1 = new ColumnDefinition();
                ColumnDefinition column2 = new ColumnDefinition();

                GridMessgroessen.RowDefinitions.Add(row1);
                GridMessgroessen.RowDefinitions.Add(row2);

                GridMessgroessen.ColumnDefinitions.Add(column1);
                GridMessgroessen.ColumnDefinitions.Add(column2);
            }
            else if (Messgroessen.Count == 4)
            {
                // Four tiles fill the same 2x2 grid, one tile per cell.
                RowDefinition row1 = new RowDefinition();
                RowDefinition row2 = new RowDefinition();

                ColumnDefinition column1 = new ColumnDefinition();
                ColumnDefinition column2 = new ColumnDefinition();

                GridMessgroessen.RowDefinitions.Add(row1);
                GridMessgroessen.RowDefinitions.Add(row2);

                GridMessgroessen.ColumnDefinitions.Add(column1);
                GridMessgroessen.ColumnDefinitions.Add(column2);
            }
            else if (Messgroessen.Count == 5)
            {
                // Five tiles cannot share equal columns across two rows, so the outer grid gets
                // only rows, and each row holds its own inner grid with two columns on top and
                // three below. Top tiles therefore get half the width and bottom tiles a third.
                RowDefinition row1 = new RowDefinition();  //row1 and row 2 are parts of GridMessgroessen
                RowDefinition row2 = new RowDefinition();

                //Define row and coulmns for grid_5_1
                ColumnDefinition column1_1 = new ColumnDefinition();
                ColumnDefinition column1_2 = new ColumnDefinition();

                //Define row and coulmns for grid_5_2
                ColumnDefinition column2_1 = new ColumnDefinition();
                ColumnDefinition column2_2 = new ColumnDefinition();
                ColumnDefinition column2_3 = new ColumnDefinition();

                GridMessgroessen.RowDefinitions.Add(row1);
                GridMessgroessen.RowDefinitions.Add(row2);

                //specify wich row ws the parent. In this cae the row is the same as for the GridMessgroessen. So put the first grid in the first row. And the secon grid in the second row.
                Grid.SetRow(grid_5_1, 0);
                grid_5_1.ColumnDefinitions.Add(column1_1);
                grid_5_1.ColumnDefinitions.Add(column1_2);

                // grid_5_2 is given columns but no rows, so it has a single row spanning its whole
                // height.
                Grid.SetRow(grid_5_2, 1);
                grid_5_2.ColumnDefinitions.Add(column2_1);
                grid_5_2.ColumnDefinitions.Add(column2_2);
                grid_5_2.ColumnDefinitions.Add(column2_3);

                //Add the grids in the GridMessgroessen
                GridMessgroessen.Children.Add(grid_5_1);
                GridMessgroessen.Children.Add(grid_5_2);
            }
            else if (Messgroessen.Count == 6)
            {
                // Six tiles use a 2x3 grid with equal cells.
                RowDefinition row1 = new RowDefinition();
                RowDefinition row2 = new RowDefinition();

                ColumnDefinition column1 = new ColumnDefinition();
                ColumnDefinition column2 = new ColumnDefinition();
                ColumnDefinition column3 = new ColumnDefinition();

                GridMessgroessen.RowDefinitions.Add(row1);
                GridMessgroessen.RowDefinitions.Add(row2);

                GridMessgroessen.ColumnDefinitions.Add(column1);
                GridMessgroessen.ColumnDefinitions.Add(column2);
                GridMessgroessen.ColumnDefinitions.Add(column3);
            }

            
            //The amounts of sensors (What to display) In the rusult of these we have the downActive, upActive, rightActive, leftActive fkags. These flag show when to show the small arrows that make the sensors able to move. Summed Up in Clockwise direction.
            if (Messgroessen.Count == 1)
            {
                // A single tile has nowhere to move, so all four arrows are off.
                Grid.SetRow(Messgroessen[0], 0);
                Grid.SetColumn(Messgroessen[0], 0);

                Grid.SetRowSpan(Messgroessen[0], 1);
                Grid.SetColumnSpan(Messgroessen[0], 1);

                Messgroessen[0].downActive = false;
                Messgroessen[0].upActive = false;
                Messgroessen[0].rightActive = false;
                Messgroessen[0].leftActive = false;
            }
            else if (Messgroessen.Count == 2)
            {
                //First sensor (Vertical: oben)
                Grid.SetRow(Messgroessen[0], 0);
                Grid.SetColumn(Messgroessen[0], 0);

                Grid.SetRowSpan(Messgroessen[0], 1);
                Grid.SetColumnSpan(Messgroessen[0], 1);

                // Arrows are switched on only toward a neighbour in list order, so the first tile
                // never gets a backward arrow and the last never a forward one. With two tiles,
                // the top one gets only down and the bottom one only up.
                Messgroessen[0].downActive = true;
                Messgroessen[0].upActive = false;
                Messgroessen[0].rightActive = false;
                Messgroessen[0].leftActive = false;

                //Second sensor (Vertical: unten)
                Grid.SetRow(Messgroessen[1], 1);
                Grid.SetColumn(Messgroessen[1], 0);

                Grid.SetRowSpan(Messgroessen[1], 1);
                Grid.SetColumnSpan(Messgroessen[1], 1);

                Messgroessen[1].downActive = false;
                Messgroessen[1].upActive = true;
                Messgroessen[1].rightActive = false;
                Messgroessen[1].leftActive = false;
            }
            else if (Messgroessen.Count == 3)
            {
                //First sensor (Horizontal links)
                Grid.SetRow(Messgroessen[0], 0);
                Grid.SetColumn(Messgroessen[0], 0);

                Grid.SetRowSpan(Messgroessen[0], 1);
                Grid.SetColumnSpan(Messgroessen[0], 1);

                Messgroessen[0].downActive = false;
                Messgroessen[0].upActive = false;
                Messgroessen[0].rightActive = true;
                Messgroessen[0].leftActive = false;

                //Second sensor (Horizontal rechts)
                Grid.SetRow(Messgroessen[1], 0);
                Grid.SetColumn(Messgroessen[1], 1);

                Grid.SetRowSpan(Messgroessen[1], 1);
                Grid.SetColumnSpan(Messgroessen[1], 1);

                Messgroessen[1].downActive = true;
                Messgroessen[1].upActive = false;
                Messgroessen[1].rightActive = false;
                Messgroessen[1].leftActive = true;

                //Third sensor (Horizontal unten)
                Grid.SetRow(Messgroessen[2], 1);
                Grid.SetColumn(Messgroessen[2], 0);

                Grid.SetRowSpan(Messgroessen[2], 1);
                // Spanning two columns lets the third tile fill the bottom row beneath the two top
                // tiles.
                Grid.SetColumnSpan(Messgroessen[2], 2);

                Messgroessen[2].downActive = false;
                Messgroessen[2].upActive = true;
                Messgroessen[2].rightActive = false;
                Messgroessen[2].leftActive = false;
            }
            else if (Messgroessen.Count == 4)
            {
                //First sensor (ganz links oben)
                Grid.SetRow(Messgroessen[0], 0);
                Grid.SetColumn(Messgroessen[0], 0);

                Grid.SetRowSpan(Messgroessen[0], 1);
                Grid.SetColumnSpan(Messgroessen[0], 1);

                // The order runs across the top row and then across the bottom row. The second and
                // third tiles each get two arrows, one per neighbour, and the two end tiles get
                // one each.
                Messgroessen[0].downActive = false;
                Messgroessen[0].upActive = false;
                Messgroessen[0].rightActive = true;
                Messgroessen[0].leftActive = false;

                //Second sensor (rechts oben)
                Grid.SetRow(Messgroessen[1], 0);
                Grid.SetColumn(Messgroessen[1], 1);

                Grid.SetRowSpan(Messgroessen[1], 1);
                Grid.SetColumnSpan(Messgroessen[1], 1);

                Messgroessen[1].downActive = true;
                Messgroessen[1].upActive = false;
                Messgroessen[1].rightActive = false;
                Messgroessen[1].leftActive = true;

                //Third sensor (ganz links unten)
                Grid.SetRow(Messgroessen[2], 1);
                Grid.SetColumn(Messgroessen[2], 0);

                Grid.SetRowSpan(Messgroessen[2], 1);
                Grid.SetColumnSpan(Messgroessen[2], 1);

                Messgroessen[2].downActive = false;
                Messgroessen[2].upActive = true;
                Messgroessen[2].rightActive = true;
                Messgroessen[2].leftActive = false;

                //Fourth sensor (rechts unten)
                Grid.SetRow(Messgroessen[3], 1);
                Grid.SetColumn(Messgroessen[3], 1);

                Grid.SetRowSpan(Messgroessen[3], 1);
                Grid.SetColumnSpan(Messgroessen[3], 1);

                Messgroessen[3].downActive = false;
                Messgroessen[3].upActive = false;
                Messgroessen[3].rightActive = false;
                Messgroessen[3].leftActive = true;
            }
            else if (Messgroessen.Count == 5)
            {
                //First sensor (grid_5_1 zeile 0, spalte 0)
                Grid.SetRow(Messgroessen[0], 0);
                Grid.SetColumn(Messgroessen[0], 0);

                Grid.SetRowSpan(Messgroessen[0], 1);
                Grid.SetColumnSpan(Messgroessen[0], 1);

                Messgroessen[0].downActive = false;
                Messgroessen[0].upActive = false;
                Messgroessen[0].rightActive = true;
                Messgroessen[0].leftActive = false;

                //Second sensor (grid_5_1 zeile 0, spalte 1)
                Grid.SetRow(Messgroessen[1], 0);
                Grid.SetColumn(Messgroessen[1], 1);

                Grid.SetRowSpan(Messgroessen[1], 1);
                Grid.SetColumnSpan(Messgroessen[1], 1);

                Messgroessen[1].downActive = true;
                Messgroessen[1].upActive = false;
                Messgroessen[1].rightActive = false;
                Messgroessen[1].leftActive = true;

                //Third sensor (grid_5_2 zeile 0, spalte 0)
                Grid.SetRow(Messgroessen[2], 1);
                Grid.SetColumn(Messgroessen[2], 0);

                Grid.SetRowSpan(Messgroessen[2], 1);
                Grid.SetColumnSpan(Messgroessen[2], 1);

                Messgroessen[2].downActive = false;
                Messgroessen[2].upActive = true;
                Messgroessen[2].rightActive = true;
                Messgroessen[2].leftActive = false;

                //Fourth sensor (grid_5_2 zeile 0, spalte 1)
                Grid.SetRow(Messgroessen[3], 1);
                Grid.SetColumn(Messgroessen[3], 1);

                Grid.SetRowSpan(Messgroessen[3], 1);
                Grid.SetColumnSpan(Messgroessen[3], 1);

                Messgroessen[3].downActive = false;
                Messgroessen[3].upActive = false;
                Messgroessen[3].rightActive = true;
                // The middle tile of the bottom row has neighbours on both sides in list order, so
                // both horizontal arrows are on.
                Messgroessen[3].leftActive = true;

                //Fifth sensor (grid_5_2 zeile 0, spalte 2)
                Grid.SetRow(Messgroessen[4], 1);
                Grid.SetColumn(Messgroessen[4], 2);

                Grid.SetRowSpan(Messgroessen[4], 1);
                Grid.SetColumnSpan(Messgroessen[4], 1);

                Messgroessen[4].downActive = false;
                Messgroessen[4].upActive = false;
                Messgroessen[4].rightActive = false;
                Messgroessen[4].leftActive = true;
            }
            else if (Messgroessen.Count == 6)
            {
                //First sensor (obere zeile, spalte 0)
                Grid.SetRow(Messgroessen[0], 0);
                Grid.SetColumn(Messgroessen[0], 0);

                Grid.SetRowSpan(Messgroessen[0], 1);
                Grid.SetColumnSpan(Messgroessen[0], 1);

                Messgroessen[0].downActive = false;
                Messgroessen[0].upActive = false;
                Messgroessen[0].rightActive = true;
                Messgroessen[0].leftActive = false;

                //Second sensor (obere zeile, spalte 1)
                Grid.SetRow(Messgroessen[1], 0);
                Grid.SetColumn(Messgroessen[1], 1);

                Grid.SetRowSpan(Messgroessen[1], 1);
                Grid.SetColumnSpan(Messgroessen[1], 1);

                Messgroessen[1].downActive = false;
                Messgroessen[1].upActive = false;
                Messgroessen[1].rightActive = true;
                Messgroessen[1].leftActive = true;

                //Third sensor (obere zeile, spalte 2)
                Grid.SetRow(Messgroessen[2], 0);
                Grid.SetColumn(Messgroessen[2], 2);

                Grid.SetRowSpan(Messgroessen[2], 1);
                Grid.SetColumnSpan(Messgroessen[2], 1);

                Messgroessen[2].downActive = true;
                Messgroessen[2].upActive = false;
                Messgroessen[2].rightActive = false;
                Messgroessen[2].leftActive = true;

                //Fourth sensor (untere zeile, spalte 0)
                Grid.SetRow(Messgroessen[3], 1);
                Grid.SetColumn(Messgroessen[3], 0);

                Grid.SetRowSpan(Messgroessen[3], 1);
                Grid.SetColumnSpan(Messgroessen[3], 1);

                Messgroessen[3].downActive = false;
                Messgroessen[3].upActive = true;
                Messgroessen[3].rightActive = true;
                Messgroessen[3].leftActive = false;

                //Fifth sensor (untere zeile, spalte 1)
                Grid.SetRow(Messgroessen[4], 1);
                Grid.SetColumn(Messgroessen[4], 1);

                Grid.SetRowSpan(Messgroessen[4], 1);
                Grid.SetColumnSpan(Messgroessen[4], 1);

                Messgroessen[4].downActive = false;
                Messgroessen[4].upActive = false;
                Messgroessen[4].rightActive = true;
                Messgroessen[4].leftActive = true;

                // Sixth sensor (untere zeile, spalte 2)
                Grid.SetRow(Messgroessen[5], 1);
                Grid.SetColumn(Messgroessen[5], 2);

                Grid.SetRowSpan(Messgroessen[5], 1);
                Grid.SetColumnSpan(Messgroessen[5], 1);

                Messgroessen[5].downActive = false;
                Messgroessen[5].upActive = false;
                Messgroessen[5].rightActive = false;
                Messgroessen[5].leftActive = true;
            }

            //ADD each sensor to its parent. So for gri 5: add the first and second sensor to grid_5_1. And the third to sev./sen. to grid_5_2. Which are themselves added to GridMessgroessen at the end.
            if (Messgroessen.Count != 5)
            {
                // Each tile is detached from any Grid it still belongs to before being added,
                // because WPF throws when an element that already has a logical parent is added to
                // another panel. After a five-tile layout the tiles still belong to the dropped
                // inner grids.
                foreach (UserControlScreenMessgroesse Messgroesse in Messgroessen)
                {
                    if (Messgroesse.Parent is System.Windows.Controls.Grid)
                    {
                        (Messgroesse.Parent as System.Windows.Controls.Grid).Children.Remove(Messgroesse);
                    }
                    GridMessgroessen.Children.Add(Messgroesse);
                }
            }
            else
            {
                // The tiles are detached the same way and then go into the inner grids, which were
                // already added to GridMessgroessen in the definitions step above.
                foreach (UserControlScreenMessgroesse Messgroesse in Messgroessen)
                {
                    if (Messgroesse.Parent is System.Windows.Controls.Grid)
                    {
                        (Messgroesse.Parent as System.Windows.Controls.Grid).Children.Remove(Messgroesse);
                    }
                }
                // The fixed indices 0 to 4 match this branch, which runs only when there are
                // exactly five tiles.
                grid_5_1.Children.Add(Messgroessen[0]);
                grid_5_1.Children.Add(Messgroessen[1]);

                grid_5_2.Children.Add(Messgroessen[2]);
                grid_5_2.Children.Add(Messgroessen[3]);
                grid_5_2.Children.Add(Messgroessen[4]);
            }

            //display a message
            if (Messgroessen.Count == 0)
            {
                // Once tiles have been shown, the label reappears only after the last tile is
                // removed.
                labelNoSensor.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed, so the label keeps its layout space while
                // invisible.
                labelNoSensor.Visibility = Visibility.Hidden;
            }

            //fire the SensorChangedEvent to inform about everything thats changed
            if (SensorChangedEvent != null)
            {
                // Raised only after the layout and the label are updated, so handlers that call
                // getDisplayedSensors see the new order.
                SensorChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes the list entry whose sensor equals the clicked tile's and then rebuilds. It
        /// matches by sensor value rather than by object, so a replacement tile created by a move
        /// is found the same way.
        /// </summary>
        private void UserControlScreenMessgroesse_btMinusClicked(object? sender, EventArgs e)
        {
            for (int Index = 0; Index < Messgroessen.Count; Index++)
            {
                if (Messgroessen[Index].Sensor == (sender as UserControlScreenMessgroesse).Sensor)
                {
                    Messgroessen.RemoveAt(Index);
                }
            }
            calculateMessgroessenParameters();
        }

        //event handler for the setting button of the individual sensors, which fires the corresponding event
        private void UserControlScreenMessgroesse_btSettingClicked(object? sender, EventArgs e)
        {
            // Each branch maps one sensor value to its event; DigitalPressureSensorSMI raises
            // btSettingPressureClicked and CO2SensorEE895 raises btSettingCo2Clicked. This
            // control, not the tile, is passed as sender, so subscribers learn the sensor only
            // from which event fired.
            if ((sender as UserControlScreenMessgroesse).Sensor == MesstechnikCommunication.Sensor_List_t.VOCSensor)
            {
                if (btSettingVOCClicked != null)
                {
                    btSettingVOCClicked(this, EventArgs.Empty);
                }
            }
            else if ((sender as UserControlScreenMessgroesse).Sensor == MesstechnikCommunication.Sensor_List_t.HumiditySensor)
            {
                if (btSettingHumidityClicked != null)
                {
                    btSettingHumidityClicked(this, EventArgs.Empty);
                }
            }
            else if ((sender as UserControlScreenMessgroesse).Sensor == MesstechnikCommunication.Sensor_List_t.TemperatureSensor)
            {
                if (btSettingTemperatureClicked != null)
                {
                    btSettingTemperatureClicked(this, EventArgs.Empty);
                }
            }
            else if ((sender as UserControlScreenMessgroesse).Sensor == MesstechnikCommunication.Sensor_List_t.DigitalPressureSensorSMI)
            {
                if (btSettingPressureClicked != null)
                {
                    btSettingPressureClicked(this, EventArgs.Empty);
                }
            }
            else if ((sender as UserControlScreenMessgroesse).Sensor == MesstechnikCommunication.Sensor_List_t.CO2SensorEE895)
            {
                if (btSettingCo2Clicked != null)
                {
                    btSettingCo2Clicked(this, EventArgs.Empty);
                }
            }
            else if ((sender as UserControlScreenMessgroesse).Sensor == MesstechnikCommunication.Sensor_List_t.flowSensor)
            {                
                // A sensor that matches none of the six values falls through without raising an
                // event.
                if (btSettingFlowClicked != null)
                {
                    btSettingFlowClicked(this, EventArgs.Empty);
                }
            }
        }

        //die messgröße wird in der liste um eine stelle nach vorne geschoben
        private void UserControlScreenMessgroesse_PositionMinus(object? sender, EventArgs e)
        {
            // Searches forward, and the Index > 0 check keeps the first tile in place. Once the
            // tile is reinserted at Index - 1 it lies behind the loop, so it moves only once.
            // Example: A,B,C with B clicked removes B (A,C) and inserts it at 0, giving B,A,C.
            for (int Index = 0; Index < Messgroessen.Count; Index++)
            {
                if (Messgroessen[Index].Sensor == ((UserControlScreenMessgroesse)sender).Sensor && Index > 0)
                {
                    Messgroessen.RemoveAt(Index);
                    // A new tile for the same sensor takes the clicked tile's place instead of the
                    // sender being reinserted. It gets the same four handlers as in
                    // addMessgroesse.
                    UserControlScreenMessgroesse userControlMessgroesse = new UserControlScreenMessgroesse(((UserControlScreenMessgroesse)sender).Sensor);
                    userControlMessgroesse.PositionPlus += UserControlScreenMessgroesse_PositionPlus;
                    userControlMessgroesse.PositionMinus += UserControlScreenMessgroesse_PositionMinus;
                    userControlMessgroesse.btMinusClicked += UserControlScreenMessgroesse_btMinusClicked;
                    userControlMessgroesse.btSettingClicked += UserControlScreenMessgroesse_btSettingClicked;
                    Messgroessen.Insert(Index - 1, userControlMessgroesse);
                }
            }
            // The layout is rebuilt and SensorChangedEvent raised even when the first tile was
            // clicked and nothing moved.
            calculateMessgroessenParameters();
        }

        //die messgröße wird in der liste um eine stelle nach hinten geschoben
        private void UserControlScreenMessgroesse_PositionPlus(object? sender, EventArgs e)
        {
            // Searches backward so that the tile reinserted at Index + 1 lies behind the loop and
            // is not found and moved again; the Index < Count - 1 check keeps the last tile in
            // place. Example: A,B,C with B clicked removes B (A,C) and inserts it at 2, giving
            // A,C,B.
            for (int Index = Messgroessen.Count - 1; Index >= 0; Index--)
            {
                if (Messgroessen[Index].Sensor == ((UserControlScreenMessgroesse)sender).Sensor && Index < (Messgroessen.Count - 1))
                {
                    Messgroessen.RemoveAt(Index);
                    UserControlScreenMessgroesse userControlMessgroesse = new UserControlScreenMessgroesse(((UserControlScreenMessgroesse)sender).Sensor);
                    userControlMessgroesse.PositionPlus += UserControlScreenMessgroesse_PositionPlus;
                    userControlMessgroesse.PositionMinus += UserControlScreenMessgroesse_PositionMinus;
                    userControlMessgroesse.btMinusClicked += UserControlScreenMessgroesse_btMinusClicked;
                    userControlMessgroesse.btSettingClicked += UserControlScreenMessgroesse_btSettingClicked;
                    Messgroessen.Insert(Index + 1, userControlMessgroesse);
                }
            }
            // The layout is rebuilt even when the last tile was clicked and the order is
            // unchanged, so listeners still receive SensorChangedEvent.
            calculateMessgroessenParameters();
        }
    }
}
