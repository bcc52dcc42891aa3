/*
 * Checks turn signalling at junctions using trigger colliders, each tagged with a side Value. The
 * first car trigger records the entry side and the current indicator in CityIndicatorInfo. The
 * next one compares the exit side with that indicator and reports a mistake through
 * BasicCarControls. Entry and exit alternate through the static EnteredJunction flag, so after an
 * entry any trigger the car passes counts as the exit.
 */
using UnityEngine;
using CarControllers;
using BackgroundJobs;
using BikeScooterControllers;
using Common;

namespace City
{
    public class JunctionIndicatorCheck : MonoBehaviour
    {
        public int Value;
        void OnTriggerEnter( Collider other )
        {
            // Only objects whose name starts with Car count; any other collider is ignored.
            if(other.gameObject.name.StartsWith("Car"))
            {
                print(Value);
                if (CityIndicatorInfo.EnteredJunction) // if exiting junction
                {
                    // Special cases for a turn between the side values 2 and -1, where the modulo
                    // rule below would give the wrong signal, so the rule skips that pair.
                    if(CityIndicatorInfo.EntryValue == -1 && CityIndicatorInfo.IndicatorValue == 1)
                    {
                        if (Value == 2)
                        {
                            print("proper indication - right turn");
                        }
                        else
                        {
                            print("indication mistake");
                            BasicCarControls.GetInstance().IndicateMistake("m_bad_right_turn");
                        }
                    }
                    else if (CityIndicatorInfo.EntryValue == 2 && CityIndicatorInfo.IndicatorValue == -1)
                    {
                        if (Value == -1)
                        {
                            print("proper indication - left turn");
                        }
                        else
                        {
                            print("indication mistake");
                            BasicCarControls.GetInstance().IndicateMistake("m_bad_left_turn");
                        }
                    }
                    else if ((CityIndicatorInfo.EntryValue - Value)%2 == CityIndicatorInfo.IndicatorValue && Mathf.Abs(CityIndicatorInfo.EntryValue - Value) != 3)
                    {
                        print(CityIndicatorInfo.EntryValue+" - "+Value+" % 2 = " + (CityIndicatorInfo.EntryValue - Value)%2);
                        print("proper indication");
                    }
                    else
                    {
                        print(CityIndicatorInfo.EntryValue + " - " + Value + " % 2 = " + (CityIndicatorInfo.EntryValue - Value)%2);
                        print("indication mistake");
                        BasicCarControls.GetInstance().IndicateMistake("m_bad_turn");
                    }
                    // Reset after every outcome, so the next trigger starts a new junction.
                    CityIndicatorInfo.EnteredJunction = false;
                    print("left junction");
                }
                else // if entering junction
                {
                    if (Settings.GetCurrentVehicle() == "lev_b") // car
                    {
                        // Left wins if both blinker flags are set; no blinker gives 0, which
                        // matches only a straight crossing.
                        CityIndicatorInfo.IndicatorValue = BlinkersController.TurningLeft ? -1 : BlinkersController.TurningRight ? 1 : 0;
                    }
                    else                                         // bike and scooter
                    {
                        CityIndicatorInfo.IndicatorValue = BlinkerController.CurrentDirection;
                    }
                    
                    CityIndicatorInfo.EntryValue = Value;
                    CityIndicatorInfo.EnteredJunction = true;
                    print("entered junction");
                    print("indicator value = " + CityIndicatorInfo.IndicatorValue);
                    print("entry value = " + CityIndicatorInfo.EntryValue);
                }
            }
        }
    }
}
