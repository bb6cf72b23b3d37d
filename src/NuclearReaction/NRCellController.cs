/*
 * Drives one grid cell of the board: it holds the cell's atom objects, lays them out, animates
 * them and shows blasts, while the game rules live in a separate controller. Every cell shares
 * static references to whichever of two controller components sits on the object tagged
 * GameController, and each public method branches on which one was found. In the main controller's
 * debug mode, a number in cellText replaces the atoms. Atoms enter through AddAtom from a pool or
 * through AddBurstAtom with an object handed in, and leave through RemoveAtomFromCell. After a
 * change, CellModified sets shake and rotation from how close the count is to capacity, and
 * LerpAtomPosition slides the atoms into the layout for that count.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace NuclearReaction
{
    public class NRCellController : MonoBehaviour
    {
        /// <summary>
        /// Shared by every cell. It is set by the first cell whose InitializeController finds the
        /// component, and later cells reuse it without searching again.
        /// </summary>
        internal static NRGameController cellController = null;
        internal static NRGameBoardManager alternateCellController = null;
        /// <summary>
        /// These flags pick the branch in every public method. The main controller wins when both
        /// could be found, because the alternate is only looked up when the main one is missing.
        /// </summary>
        internal static bool isCellControllerActive = false;
        internal static bool isAlternateCellControllerActive = false;
        public Image[] gridBackground;
        /// <summary>
        /// Parent of every atom in the cell. Update rotates and shakes it, so all atoms move
        /// together.
        /// </summary>
        public Transform atomHolder;
        public CellDetails cellDetails;
        /// <summary>
        /// Shows the atom count instead of atom objects, either in debug mode or when no controller
        /// was found. Start hides it in the other cases.
        /// </summary>
        public TextMeshProUGUI cellText;

        private static Vector3 zeroVector = Vector3.zero;
        private static Quaternion identityQuaternion = Quaternion.identity;
        private int cellRow;
        private int cellColumn;
        /// <summary>
        /// Set by SetCell. CellModified handles 2, 3 and 4 only, and the slide and shake updates
        /// only run while the atom count is below this value.
        /// </summary>
        private int cellCapacity;
        private int currentPlayer;
        private int currentPlayerColor;
        /// <summary>
        /// shakeUp records which side of the shake the holder is on. The other two flags coordinate
        /// overlapping LerpAtomPosition runs.
        /// </summary>
        private bool shakeUp, lerpAtomCoroutineRunning, stopOldLerpAtomLoop;
        /// <summary>
        /// Counts LerpAtomPosition starts. Each run keeps its own number, and only the run matching
        /// the latest value keeps moving atoms.
        /// </summary>
        private int lerpAtomRuns;
        /// <summary>
        /// Atoms in the order they arrived. RemoveAtomFromCell takes from the front, and BurstAtom
        /// reads the blast type from the back.
        /// </summary>
        private List<GameObject> cellAtoms = new List<GameObject>();
        private float rotationAmount, skipShakes, shakeAmount;
        /// <summary>
        /// Sign for each of the x, y and z rotation axes, redrawn by RefreshRotationDirection.
        /// </summary>
        private int[] rotationDirections = { 1, 1, 1 };
        /// <summary>
        /// One wait object shared by all cells for EnableTrail.
        /// </summary>
        private static WaitForSeconds halfSecond = new WaitForSeconds(0.5f);
        private int shakeFramesSkipped;

        /// <summary>
        /// Looks up the controller as soon as the cell exists, so that SetCell and Start can rely
        /// on the static flags.
        /// </summary>
        private void Awake()
        {
            InitializeController();
        }
               
        /// <summary>
        /// Hides the number text unless the main controller is in debug mode. With no controller
        /// found, the text stays visible as the fallback display.
        /// </summary>
        public void Start()
        {
            if (cellController != null&&cellController.debugGame==false)
            {
                cellText.enabled = false;
            }
            else if (isAlternateCellControllerActive)
            {
                cellText.enabled = false;
            }
        }

        /// <summary>
        /// Only searches when no main controller is stored yet. It looks for NRGameController on
        /// the GameController-tagged object first, and only tries NRGameBoardManager when that is
        /// missing and no alternate is stored yet. The flags record which one was found, and the
        /// log lines report the outcome.
        /// </summary>
        private void InitializeController()
        {
            if (cellController == null)
            {
                isCellControllerActive = false;
                cellController = GameObject.FindWithTag("GameController").GetComponent<NRGameController>();
                if (cellController == null)
                {
                    if (alternateCellController == null)
                    {
                        isAlternateCellControllerActive = false;
                        alternateCellController = GameObject.FindWithTag("GameController").GetComponent<NRGameBoardManager>();
                        if (alternateCellController == null)
                        {
                            Debug.LogError("Cell Controller and Alternate Cell Controller Not Found");
                        }
                        else
                        {
                            isAlternateCellControllerActive = true;
                        }
                    }
                }
                else
                {
                    isCellControllerActive = true;
                }
              
            }
            else
            {

            }
            if (isCellControllerActive)
            {
                Debug.Log("Cell Controller Active");
            }
            else
            {
                Debug.Log("Cell Controller Not Active");
            }
            if (cellController == null)
            {
                Debug.Log("Cell Controller Null");
            }
            else
            {
                Debug.Log("Cell Controller Not Null");
            }
        }

        /// <summary>
        /// Spins the holder each frame by rotationAmount degrees per second on each axis, signed by
        /// rotationDirections. Zero values set by CellModified turn either motion off.
        /// </summary>
        private void Update()
        {
            if (rotationAmount != 0)
            {
                atomHolder.Rotate(Time.deltaTime * rotationAmount * rotationDirections[0], Time.deltaTime * rotationAmount * rotationDirections[1], Time.deltaTime * rotationAmount * rotationDirections[2]);
            }
            if (shakeAmount != 0)
            {
                Vector3 finalPosition = zeroVector;
                // Moves the holder only once every skipShakes+1 frames. With skipShakes 2,
                // shakeFramesSkipped counts 0, 1 and 2, and the holder flips on the third frame.
                if (skipShakes <= shakeFramesSkipped)
                {
                    // The shake flips the holder's local x between +shakeAmount and -shakeAmount
                    // around the centre.
                    if (!shakeUp)
                    {
                        finalPosition.x = shakeAmount;
                        atomHolder.localPosition = finalPosition;
                        shakeUp = true;
                    }
                    else
                    {
                        finalPosition.x = -shakeAmount;
                        atomHolder.localPosition = finalPosition;
                        shakeUp = false;
                    }
                    shakeFramesSkipped = 0;
                }
                else
                {
                    shakeFramesSkipped++;
                }
            }
        }

        /// <summary>
        /// Returns the cell to empty. Stopping all coroutines ends any slide, trail delay or blast
        /// wait in progress, so the lerp flags are cleared here because no run will reach its own
        /// cleanup. The atom list is only cleared, and CellModified with zero atoms then stops
        /// shake and rotation.
        /// </summary>
        public void ResetCell()
        {
            StopAllCoroutines();
            lerpAtomCoroutineRunning = false;
            stopOldLerpAtomLoop = false;
            rotationAmount = 0;
            skipShakes = 0;
            shakeAmount = 0;
            currentPlayer = 0;
            currentPlayerColor = 0;
            cellAtoms.Clear();
            CellModified();
            RefreshRotationDirection();
        }

        /// <summary>
        /// Chooses shake and rotation from how many atoms the cell lacks to reach capacity: one
        /// short gives the high tier, two short medium and three short low. For example, capacity 3
        /// with 2 atoms uses highSkake and highRotation, while capacity 4 with 2 atoms uses the
        /// medium tier. A count outside a capacity's cases logs an error and keeps the previous
        /// values.
        /// </summary>
        private void CellModified()
        {
            // Re-centres the holder so a new shake starts from the middle. A capacity other than
            // 2, 3 or 4 changes nothing beyond this.
            atomHolder.localPosition = zeroVector;
            if (cellCapacity == 4)
            {
                switch (cellAtoms.Count)
                {
                    case 0:
                        shakeAmount = 0;
                        skipShakes = 0;
                        rotationAmount = 0;
                        break;
                    case 1:
                        shakeAmount = cellDetails.lowShake.shakeAmount;
                        skipShakes = cellDetails.lowShake.skipShake;
                        rotationAmount = cellDetails.lowRotation;
                        break;
                    case 2:
                        shakeAmount = cellDetails.mediumShake.shakeAmount;
                        skipShakes = cellDetails.mediumShake.skipShake;
                        rotationAmount = cellDetails.mediumRotation;
                        break;
                    case 3:
                        shakeAmount = cellDetails.highSkake.shakeAmount;
                        skipShakes = cellDetails.highSkake.skipShake;
                        rotationAmount = cellDetails.highRotation;
                        break;
                    default:
                        Debug.LogError("Cell Capacity is not in the limits of total atoms in a cell. Cell " + cellRow + "," + cellColumn + " : Cell Capacity " + cellCapacity + " Current Total Atoms " + cellAtoms.Count);
                        break;
                }
            }
            else if (cellCapacity == 3)
            {
                switch (cellAtoms.Count)
                {
                    case 0:
                        shakeAmount = 0;
                        skipShakes = 0;
                        rotationAmount = 0;
                        break;
                    case 1:
                        shakeAmount = cellDetails.mediumShake.shakeAmount;
                        skipShakes = cellDetails.mediumShake.skipShake;
                        rotationAmount = cellDetails.mediumRotation;
                        break;
                    case 2:
                        shakeAmount = cellDetails.highSkake.shakeAmount;
                        skipShakes = cellDetails.highSkake.skipShake;
                        rotationAmount = cellDetails.highRotation;
                        break;
                    default:
                        Debug.LogError("Cell Capacity is not in the limits of total atoms in a cell. Cell " + cellRow + "," + cellColumn + " : Cell Capacity " + cellCapacity + " Current Total Atoms " + cellAtoms.Count);
                        break;
                }
            }
            else if (cellCapacity == 2)
            {
                switch (cellAtoms.Count)
                {
                    case 0:
                        shakeAmount = 0;
                        skipShakes = 0;
                        rotationAmount = 0;
                        break;
                    case 1:
                        shakeAmount = cellDetails.highSkake.shakeAmount;
                        skipShakes = cellDetails.highSkake.skipShake;
                        rotationAmount = cellDetails.highRotation;
                        break;
                    default:
                        Debug.LogError("Cell Capacity is not in the limits of total atoms in a cell. Cell " + cellRow + "," + cellColumn + " : Cell Capacity " + cellCapacity + " Current Total Atoms " + cellAtoms.Count);
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the cell's place and capacity, and retries the controller lookup if Awake found
        /// neither controller.
        /// </summary>
        public void SetCell(int row, int column, int capacity)
        {
            cellRow = row;
            cellColumn = column;
            cellCapacity = capacity;
            Debug.Log("Set Cell Called 1 " + isCellControllerActive + "  " + isAlternateCellControllerActive);
            if (isCellControllerActive == false && isAlternateCellControllerActive == false)
            {
                InitializeController();
            }
            Debug.Log("Set Cell Called 2 " + isCellControllerActive + "  " + isAlternateCellControllerActive);
            if (isCellControllerActive)
            {
                Debug.Log("Button Click Added");
                // The lambda reads cellRow and cellColumn at click time, so the click reports the
                // values current then.
                GetComponent<Button>().onClick.AddListener(() => { cellController.GridClicked(cellRow, cellColumn); });
            }
            else if (isAlternateCellControllerActive)
            {
            }
        }

        /// <summary>
        /// Turns the atom's trail on half a second after the atom was placed.
        /// </summary>
        private IEnumerator EnableTrail(TrailRenderer trailRenderer)
        {
            yield return halfSecond;
            trailRenderer.enabled = true;
        }

        /// <summary>
        /// Tops the cell up to newTotalAtoms by taking atoms of atomType from the controller's
        /// pool. For example, with 1 atom held and newTotalAtoms 3, atomsRequired is 2, so two
        /// pooled atoms are centred in the holder, coloured gridColor and added. If newTotalAtoms
        /// is not above the current count, none are added.
        /// </summary>
        public void AddAtom(int newTotalAtoms, int gridColor, int atomType)
        {
            if (isCellControllerActive)
            {
                if (cellController.debugGame == false)
                {
                    currentPlayerColor = gridColor;
                    int atomsRequired = newTotalAtoms - cellAtoms.Count;
                    for (int i = 0; i < atomsRequired; i++)
                    {
                        cellController.atomPool[atomType].TryGetNextObject(atomHolder.position, identityQuaternion, out GameObject tempObject);
                        tempObject.transform.parent = atomHolder.transform;
                        tempObject.transform.localPosition = zeroVector;
                        tempObject.transform.localRotation = identityQuaternion;
                        tempObject.transform.localScale = tempObject.GetComponent<NRAtomController>().atomDetails.atomScale;
                        cellAtoms.Add(tempObject.GetComponent<NRAtomController>().ChangeAtomColor(currentPlayerColor));
                        StartCoroutine(EnableTrail(tempObject.GetComponent<TrailRenderer>()));
                    }
                   


                    // Layout and shake only update while the count stays below capacity. At or
                    // above capacity, this method leaves the atoms where they were placed.
                    if (cellAtoms.Count < cellCapacity)
                    {
                        if (atomsRequired != 0)
                        {
                            StartCoroutine(LerpAtomPosition());
                        }
                      
                        CellModified();
                        RefreshRotationDirection();
                    }
                }
                else
                {
                    // In debug mode only the number is shown and no atom objects are used.
                    cellText.text = newTotalAtoms.ToString();
                    currentPlayerColor = gridColor;
                    cellText.color = Color.white;
                }
            }

            else if (isAlternateCellControllerActive)
            {

                currentPlayerColor = gridColor;
                int atomsRequired = newTotalAtoms - cellAtoms.Count;
                for (int i = 0; i < atomsRequired; i++)
                {
                    alternateCellController.atomPool[atomType].TryGetNextObject(atomHolder.position, identityQuaternion, out GameObject tempObject);
                    tempObject.transform.parent = atomHolder.transform;
                    tempObject.transform.localPosition = zeroVector;
                    tempObject.transform.localRotation = identityQuaternion;
                    tempObject.transform.localScale = tempObject.GetComponent<NRAtomController>().atomDetails.atomScale;
                    cellAtoms.Add(tempObject.GetComponent<NRAtomController>().ChangeAtomColor(currentPlayerColor));
                    // Unity cannot start a coroutine on an inactive object, so this branch skips
                    // the trail delay and the slide when the cell is hidden.
                    if (gameObject.activeInHierarchy)
                    {
                        StartCoroutine(EnableTrail(tempObject.GetComponent<TrailRenderer>()));
                    }
                }
                if (cellAtoms.Count < cellCapacity)
                {
                    if (atomsRequired != 0&& gameObject.activeInHierarchy)
                    {
                        StartCoroutine(LerpAtomPosition());
                    }
                    else if (atomsRequired < 0)
                    {
                        Debug.LogError("Atoms Added is -ve");
                    }
                  
                    CellModified();
                    RefreshRotationDirection();
                }
            }
            else
            {
                // With no controller found, the cell falls back to the text display.
                cellText.text = newTotalAtoms.ToString();
                currentPlayerColor = gridColor;
                cellText.color = Color.white;
            }
        }

        /// <summary>
        /// Random.Range with integers excludes the upper bound, so each axis gets 1 or -1 with even
        /// odds.
        /// </summary>
        private void RefreshRotationDirection()
        {
            int totalDirection = rotationDirections.Length;
            for (int i = 0; i < totalDirection; i++)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    rotationDirections[i] = 1;
                }
                else
                {
                    rotationDirections[i] = -1;
                }
            }
        }

        /// <summary>
        /// Slides every atom from where it is now to the layout slot that cellDetails gives for the
        /// current count.
        /// </summary>
        private IEnumerator LerpAtomPosition()
        {
            if (cellAtoms.Count < cellCapacity)
            {
                bool runThisloop = false;
                // A newer run takes over from an older one. The new run raises stopOldLerpAtomLoop
                // and marks itself with runThisloop and its number. On its next frame an older run
                // sees it is no longer the newest, clears the flag and ends. Only the newest run
                // keeps moving the atoms.
                int thisRun = ++lerpAtomRuns;
                if (lerpAtomCoroutineRunning == true)
                {
                    stopOldLerpAtomLoop = true;
                    runThisloop = true;
                }
                else
                {
                    lerpAtomCoroutineRunning = true;
                }

                float startTime = Time.time;
                List<Vector3> atomOriginalPosition = new List<Vector3>();
                List<Vector3> atomFinalPosition = new List<Vector3>();
                List<float> journeyLength = new List<float>();
                // The count is captured here, and the loop only touches these first totalCellAtoms
                // entries.
                int totalCellAtoms = cellAtoms.Count;
                switch (totalCellAtoms)
                {
                    case 1:
                        for (int i = 0; i < totalCellAtoms; i++)
                        {
                            atomOriginalPosition.Add(cellAtoms[i].transform.localPosition);
                            atomFinalPosition.Add(new Vector3(cellDetails.singleAtom.x, cellDetails.singleAtom.y, cellDetails.singleAtom.z));
                            journeyLength.Add(Vector3.Distance(atomOriginalPosition[i], atomFinalPosition[i]));
                        }
                        // Move such that the atom occupies the position mentioned in the cell details

                        break;
                    case 2:
                        for (int i = 0; i < totalCellAtoms; i++)
                        {
                            atomOriginalPosition.Add(cellAtoms[i].transform.localPosition);
                            atomFinalPosition.Add(new Vector3(cellDetails.twoAtoms[i].x, cellDetails.twoAtoms[i].y, cellDetails.twoAtoms[i].z));
                            journeyLength.Add(Vector3.Distance(atomOriginalPosition[i], atomFinalPosition[i]));
                        }
                        // Move such that the two atoms occupy the two positions defined in the cell details
                        break;
                    case 3:
                        for (int i = 0; i < totalCellAtoms; i++)
                        {
                            atomOriginalPosition.Add(cellAtoms[i].transform.localPosition);
                            atomFinalPosition.Add(new Vector3(cellDetails.threeAtoms[i].x, cellDetails.threeAtoms[i].y, cellDetails.threeAtoms[i].z));
                            journeyLength.Add(Vector3.Distance(atomOriginalPosition[i], atomFinalPosition[i]));
                        }
                        // Move such that the three atoms occupy the three positions defined in the cell details
                        break;
                    // With 0 or more than 3 atoms the lists stay empty, so the loop below finds
                    // nothing to move and ends after one frame.
                    default:
                        Debug.LogError("Lerp Failed: Cell :" + cellRow + "," + cellColumn + " has " + cellAtoms.Count + " atoms!");
                        break;
                }
                bool loopWorking = true;
                while (loopWorking)
                {
                    // Waiting first means the first move happens on the next frame, after the
                    // caller has finished placing atoms.
                    yield return null;
                    loopWorking = false;
                    // A run also ends once a burst has taken atoms from the list it slides.
                    if ((stopOldLerpAtomLoop==false || runThisloop) && thisRun == lerpAtomRuns && cellAtoms.Count >= totalCellAtoms)
                    {
                        for (int i = 0; i < totalCellAtoms; i++)
                        {
                            // The loop keeps running until every atom sits exactly on its target.
                            if (atomFinalPosition[i] != cellAtoms[i].transform.localPosition)
                            {
                                loopWorking = true;
                            }
                        }
                        if (loopWorking)
                        {
                            for (int i = 0; i < totalCellAtoms; i++)
                            {
                                // The fraction is elapsed seconds times atomsInternalMoveSpeed,
                                // divided by that atom's distance. With speed 2 and a distance of
                                // 0.5, the atom arrives after 0.25 s. Vector3.Lerp clamps the
                                // fraction to 1, so atoms that arrive early stay on their slot
                                // while the others finish.
                                float distCovered = (Time.time - startTime) * cellDetails.atomsInternalMoveSpeed;
                                float fractionOfJourney = distCovered / journeyLength[i];
                                cellAtoms[i].transform.localPosition = Vector3.Lerp(atomOriginalPosition[i], atomFinalPosition[i], fractionOfJourney);
                            }
                        }
                        if (isCellControllerActive && cellController.debugGame)
                        {
                            Debug.Log("Cell :" + cellRow + "," + cellColumn + " Atom Translate Loop Running ");
                        }
                    }
                    else
                    {
                        stopOldLerpAtomLoop = false;
                        if (isCellControllerActive && cellController.debugGame)
                        {
                            Debug.Log("Old Coroutine Stopped");
                        }
                    }
                }

                // The flag is cleared by the newest run when it ends, so a later call starts clean.
                if (thisRun == lerpAtomRuns)
                {
                    lerpAtomCoroutineRunning = false;
                }
            }
        }

        /// <summary>
        /// Deactivates the blast effect once its particle system's main duration has passed.
        /// </summary>
        private IEnumerator DisableBlastWithOver(GameObject particleSystemObject)
        {
            float waitTime = particleSystemObject.GetComponent<ParticleSystem>().main.duration;
            yield return new WaitForSeconds(waitTime);
            particleSystemObject.SetActive(false);
        }

        internal Transform GetAtomHolder()
        {
            return atomHolder;
        }

        /// <summary>
        /// Hands out the oldest atom, at the front of the list, and forgets it; the cell's shake
        /// and layout are not updated here. Shortening the list also ends any running
        /// LerpAtomPosition, whose loop needs the count it started with. Debug mode and the
        /// no-controller case return null.
        /// </summary>
        internal GameObject RemoveAtomFromCell()
        {
            if (isCellControllerActive)
            {
                if (cellController.debugGame == false)
                {
                    if (cellAtoms.Count == 0)
                    {
                        Debug.LogError("Cell Remove :" + cellRow + "," + cellColumn + " has " + cellAtoms.Count + " atoms!");
                    }
                    GameObject lastAtom = cellAtoms[0];
                    cellAtoms.RemoveAt(0);
                    if (lastAtom == null)
                    {
                        Debug.LogError("Cell atoms is not having any  gameObject"); }
                    return lastAtom;
                }
                else
                {
                    return null;
                }
            }
            else if (isAlternateCellControllerActive)
            {
                if (cellAtoms.Count == 0)
                {
                    Debug.LogError("Cell Remove :" + cellRow + "," + cellColumn + " has " + cellAtoms.Count + " atoms!");
                }
                GameObject lastAtom = cellAtoms[0];
                cellAtoms.RemoveAt(0);
                if (lastAtom == null)
                { Debug.LogError("Cell atoms is not having any  gameObject"); }
                return lastAtom;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Takes in an atom object handed in by the caller. Setting transform.parent keeps the
        /// atom's world position, so it starts where it was, and MoveToNewCell then slides it to
        /// this holder, but only on an active cell.
        /// </summary>
        internal void AddBurstAtom(GameObject newAtom, int playerColor)
        {
            if (isCellControllerActive)
            {
                if (cellController.debugGame == false)
                {
                    currentPlayerColor = playerColor;
                    newAtom.transform.parent = atomHolder;
                    cellAtoms.Add(newAtom);
                    if (gameObject.activeInHierarchy)
                    {
                        StartCoroutine(MoveToNewCell(newAtom));
                    }
                }
                else
                {
                    // The text is parsed and incremented, so it must hold an integer, as AddAtom
                    // and BurstAtom leave it.
                    int totalAtoms = int.Parse(cellText.text);
                    cellText.text = (totalAtoms + 1).ToString();
                    cellText.color = Color.white;
                }
            }
            else if (isAlternateCellControllerActive)
            {

                    currentPlayerColor = playerColor;
                    newAtom.transform.parent = atomHolder;
                    cellAtoms.Add(newAtom);
                    if (gameObject.activeInHierarchy)
                    {
                        StartCoroutine(MoveToNewCell(newAtom));
                    }
                
            }

        }

        /// <summary>
        /// Moves the atom in world space from its start to the holder's position over a fixed 0.4
        /// s, ending on the first frame after that time has passed. For example, at 0.2 s t is 0.5
        /// and the atom is halfway. Afterwards, if the cell is still below capacity, the layout
        /// slide and shake update follow.
        /// </summary>
        private IEnumerator MoveToNewCell(GameObject atom)
        {
            Vector3 originalPosition = atom.transform.position;
            Vector3 finalPosition = atomHolder.position;
            float startTime = Time.time;
            bool isCompleted = false;
            while (isCompleted == false)
            {
                atom.transform.position = Vector3.Lerp(originalPosition, finalPosition, (Time.time - startTime) / 0.4f);
                yield return null;
                if ((Time.time - startTime) / 0.4f > 1)
                {
                    isCompleted = true;
                }
            }

            if (cellAtoms.Count < cellCapacity)
            {
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(LerpAtomPosition());
                }
                CellModified();
            }
            // All atoms take currentPlayerColor as it stands now, so a colour set by a later call
            // during the 0.4 s move applies.
            int totalAtoms = cellAtoms.Count;
            for (int i = 0; i < totalAtoms; i++)
            {
                cellAtoms[i].GetComponent<NRAtomController>().ChangeAtomColor(currentPlayerColor);
            }
        }

        public void ChangeGridColor(Color newColor)
        {
            for (int i = 0; i < gridBackground.Length; i++)
            {
                gridBackground[i].color = newColor;
            }
        }

        /// <summary>
        /// Shows a blast and recolours the atoms still in the cell to burstColor. The blast type
        /// comes from the last atom in the list through GetBlastID, so at least one atom must
        /// remain. No blast is shown once the controller reports game over. Debug mode resets the
        /// text to 0 instead.
        /// </summary>
        public void BurstAtom(int burstColor)
        {
            if (isCellControllerActive)
            {
                if (cellController.debugGame == false)
                {
                    currentPlayerColor = burstColor;
                    
                    if (cellController.CheckGameOver() == false)
                    {
                        cellController.blastPool[cellAtoms[cellAtoms.Count - 1].GetComponent<NRAtomController>().GetBlastID()].TryGetNextObject(zeroVector, identityQuaternion, out GameObject tempObject);
                        tempObject.transform.parent = atomHolder.transform;
                        tempObject.transform.localPosition = zeroVector;
                        tempObject.transform.localRotation = identityQuaternion;
                        // The effect sits at the holder's centre with the blast scale from its own
                        // atom details.
                        tempObject.transform.localScale = tempObject.GetComponent<NRAtomController>().atomDetails.blastScale;
                        tempObject.GetComponent<NRAtomController>().ChangeBurstColor(currentPlayerColor);
                        // On an inactive cell the effect is left active, as the timed switch-off
                        // cannot start.
                        if (gameObject.activeInHierarchy)
                        {
                            StartCoroutine(DisableBlastWithOver(tempObject));
                        }
                    }

                    int totalAtoms = cellAtoms.Count;
                    for (int i = 0; i < totalAtoms; i++)
                    {
                        cellAtoms[i].GetComponent<NRAtomController>().ChangeAtomColor(currentPlayerColor);
                    }
                }
                else
                {
                    cellText.text = "0";
                    cellText.color = Color.white;
                }
            }
            else if (isAlternateCellControllerActive)
            {


                    currentPlayerColor = burstColor;
                    if (alternateCellController.CheckGameOver() == false)
                    {
                        alternateCellController.blastPool[cellAtoms[cellAtoms.Count - 1].GetComponent<NRAtomController>().GetBlastID()].TryGetNextObject(zeroVector, identityQuaternion, out GameObject tempObject);
                        tempObject.transform.parent = atomHolder.transform;
                        tempObject.transform.localPosition = zeroVector;
                        tempObject.transform.localRotation = identityQuaternion;
                        tempObject.transform.localScale = tempObject.GetComponent<NRAtomController>().atomDetails.blastScale;
                        tempObject.GetComponent<NRAtomController>().ChangeBurstColor(currentPlayerColor);
                        if (gameObject.activeInHierarchy)
                        {
                            StartCoroutine(DisableBlastWithOver(tempObject));
                        }
                    }
                    int totalAtoms = cellAtoms.Count;
                    for (int i = 0; i < totalAtoms; i++)
                    {
                        cellAtoms[i].GetComponent<NRAtomController>().ChangeAtomColor(currentPlayerColor);
                    }
                
            }
        }
    }
}
