/*
 * Places, removes, picks and inspects grid blocks under the mouse for the level builder. Every
 * action raycasts from the main camera into the buildableSurface layers through GetHitPoint, which
 * snaps the hit to an integer grid cell. Each action then checks the objects dictionary, which
 * maps each occupied cell to its block GameObject and is this class's only record of what has been
 * built. Press callbacks fire single actions, while Update repeats build or destroy each frame
 * when drag placement is on and keeps the hover indicator in step. Opening properties hands the
 * block to the properties panel and shows its popup.
 */
using System.Collections.Generic;
using System.Linq;
using TalbeNix.GlassUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace TalbeNix.GlassUI.Custom
{
    public class LevelBuilderPlacement : MonoBehaviour
    {
        /// <summary>
        /// Chooses how GetHitPoint turns a ray hit into a cell; Auto picks between the ground rule
        /// and the neighbour-cell rule by the hit object's tag.
        /// </summary>
        private enum HitPointType
        {
            Raw,
            ObjectPosition,
            AdjustedObjectPosition,
            Auto
        }

        public LevelBuilder levelBuilder;
        public LayerMask buildableSurface;
        public Transform levelContainer;
        public GameObject buildIndicator;
        public LevelBuilderPropertiesPanel propertiesPanelInfo;
        public Popup propertiesPopup;

        private Camera camera;
        private EventSystem eventSystem;
        private MasterInput controls;
        private Mouse mouse;
        /// <summary>
        /// Set by the camera rig while it rotates; it hides the indicator whatever the hover
        /// result.
        /// </summary>
        public bool forceDisablePlaceIndicator;

        /// <summary>
        /// Keys are cells whose components come from RoundToInt, so exact Vector3 equality finds
        /// the same block again.
        /// </summary>
        public Dictionary<Vector3, GameObject> objects = new Dictionary<Vector3, GameObject>();
        private bool build;
        private bool destroy;
        /// <summary>
        /// Returned when the ray hits nothing. Clamped cells have z of at least 1, so they never
        /// equal it.
        /// </summary>
        private Vector3 errorVector = new Vector3(-1, -1, -1);

        private void Awake()
        {
            camera = Camera.main;
            eventSystem = EventSystem.current;
            mouse = InputSystem.GetDevice<Mouse>();
            SetupControls();
        }

        public bool CanRegenerateSafely(int newLength)
        {
            // Returns true at once when the length grows or stays the same. When it shrinks, it
            // returns true only if no block has z beyond newLength; for example, going from 100 to
            // 80 with a block at z 90 returns false.
            if ((LevelBuilder.LevelLength - newLength) <= 0)
                return true;

            bool doesContain = false;
            foreach (var item in objects)
            {
                if (item.Key.z <= newLength)
                    continue;

                doesContain = true;
                break;
            }

            return !doesContain;
        }

        public void DeleteAllExtraneousBlocks()
        {
            // Copied to an array first because removing entries while enumerating the dictionary
            // throws. Compares against the LevelLength current at the call.
            foreach (var item in objects.Where(o => o.Key.z > LevelBuilder.LevelLength).ToArray())
            {
                // This one-argument Destroy resolves to Unity's Object.Destroy, not this class's
                // parameterless Destroy method.
                Destroy(item.Value);
                objects.Remove(item.Key);
            }
        }

        #region Controls

        private void OnEnable()
        {
            controls.Enable();
        }

        private void OnDisable()
        {
            controls.Disable();
        }

        private void SetupControls()
        {
            controls = new MasterInput();

            // Build.
            controls.LevelBuilder.Build.started += ctx => Build();
            controls.LevelBuilder.Build.performed += ctx => build = true;
            controls.LevelBuilder.Build.canceled += ctx => build = false;

            // Destroy.
            controls.LevelBuilder.Destroy.started += ctx => Destroy();
            controls.LevelBuilder.Destroy.performed += ctx => destroy = true;
            controls.LevelBuilder.Destroy.canceled += ctx => destroy = false;

            // Select.
            controls.LevelBuilder.Select.performed += ctx => Select();

            // Open properties.
            controls.LevelBuilder.OpenProperties.performed += ctx => Properties();

            controls.Enable();
        }

        private void Update()
        {
            // With drag placement on, holding a button repeats the action every frame;
            // ObjectExists keeps a cell from being filled twice.
            if (levelBuilder.dragPlace)
            {
                if (build)
                    Build();

                if (destroy)
                    Destroy();
            }

            UpdateBuildIndicator();
        }

        #endregion

        private void UpdateBuildIndicator()
        {
            // The indicator shows only when it is not forced off, the pointer is not over UI, the
            // ray hits, and the target cell is empty.
            if (forceDisablePlaceIndicator)
            {
                buildIndicator.SetActive(false);
                return;
            }

            if (IsUIBlockingPointer())
            {
                buildIndicator.SetActive(false);
                return;
            }

            var point = GetHitPoint(Color.cyan);
            if (point == errorVector)
            {
                buildIndicator.SetActive(false);
                return;
            }

            if (ObjectExists(point))
            {
                buildIndicator.SetActive(false);
                return;
            }

            buildIndicator.SetActive(true);
            buildIndicator.transform.position = point;
        }

        private int RoundClamp(float input, float min, float max)
            => Mathf.RoundToInt(Mathf.Clamp(input, min, max));

        public bool ObjectExists(Vector3 point) => objects.ContainsKey(point);

        private Vector3 GetHitPoint(Color colour, HitPointType type = HitPointType.Auto)
        {
            // Casts up to 1000 units and only against the buildableSurface layers.
            var ray = camera.ScreenPointToRay(mouse.position.ReadValue());
            if (Physics.Raycast(ray, out RaycastHit hit, 1000, buildableSurface))
            {
                Debug.DrawLine(camera.transform.position, hit.point, colour);
                Vector3 rawPoint;
                switch (type)
                {
                    case HitPointType.Raw:
                        // Raw pins y to 0, so it always lands on the floor row.
                        rawPoint = new Vector3(RoundClamp(hit.point.x, -10, 10), RoundClamp(hit.point.y, 0, 0), RoundClamp(hit.point.z, 1, LevelBuilder.LevelLength));
                        break;

                    case HitPointType.ObjectPosition:
                        // Uses the hit object's own position unrounded, which equals the key Build
                        // stored the block under because the block sits exactly at its cell.
                        rawPoint = hit.transform.position;
                        break;

                    case HitPointType.AdjustedObjectPosition:
                        rawPoint = hit.transform.position + hit.normal;
                        // Steps one cell out through the face that was hit. Without allAxisPlace,
                        // y is held at 0, so the top face of a block at (2,0,5) gives (2,1,5),
                        // which is clamped back to the occupied (2,0,5).
                        rawPoint = new Vector3(RoundClamp(rawPoint.x, -10, 10), RoundClamp(rawPoint.y, 0, levelBuilder.allAxisPlace ? 50 : 0), RoundClamp(rawPoint.z, 1, LevelBuilder.LevelLength));
                        break;

                    case HitPointType.Auto:
                    default:
                        // Ground hits snap the contact point itself; any other hit is handled like
                        // AdjustedObjectPosition.
                        if (hit.transform.CompareTag("Ground"))
                        {
                            rawPoint = new Vector3(RoundClamp(hit.point.x, -10, 10), RoundClamp(hit.point.y, 0, levelBuilder.allAxisPlace ? 50 : 0), RoundClamp(hit.point.z, 1, LevelBuilder.LevelLength));
                        }
                        else
                        {
                            rawPoint = hit.transform.position + hit.normal;
                            rawPoint = new Vector3(RoundClamp(rawPoint.x, -10, 10), RoundClamp(rawPoint.y, 0, levelBuilder.allAxisPlace ? 50 : 0), RoundClamp(rawPoint.z, 1, LevelBuilder.LevelLength));
                        }
                        break;
                }

                // Kept only for the gizmo drawn in OnDrawGizmos.
                debugPoint = rawPoint;

                return rawPoint;
            }

            return errorVector;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(debugPoint, 0.1f);
        }

        private Vector3 debugPoint;

        #region Control callbacks

        private void Build()
        {
            if (IsUIBlockingPointer())
                return;

            var point = GetHitPoint(Color.cyan);

            if (point == errorVector)
                return;

            if (ObjectExists(point))
                return;

            // Each block is assembled from the selected ID's mesh and material; the name shows the
            // ID in the hierarchy.
            var container = new GameObject();
            container.name = $"[{levelBuilder.SelectedBlockID}]";
            container.transform.parent = levelContainer;
            container.transform.position = point;

            var meshFilter = container.AddComponent<MeshFilter>();
            meshFilter.mesh = GlobalManager.GetObjectMesh(levelBuilder.SelectedBlockID);

            var renderer = container.AddComponent<MeshRenderer>();
            renderer.material = GlobalManager.GetObjectMaterial(levelBuilder.SelectedBlockID);

            // Added after the mesh is set so it fits the mesh bounds. This collider is what later
            // rays hit for destroy, select and properties.
            container.AddComponent<BoxCollider>();

            var blockReference = container.AddComponent<BuilderBlock>();
            blockReference.blockID = levelBuilder.SelectedBlockID;

            // Recording the cell makes ObjectExists reject further builds there and lets the other
            // actions find this block.
            objects[point] = container;

            // If the properties popup is already open, it switches to the block just placed.
            if (propertiesPopup.currentState == State.Shown)
                UpdateProperties(blockReference, point);
        }

        private void Destroy()
        {
            if (IsUIBlockingPointer())
                return;

            // ObjectPosition targets the block that was hit rather than the empty cell beside it.
            var point = GetHitPoint(Color.red, HitPointType.ObjectPosition);

            if (point == errorVector)
                return;

            if (!ObjectExists(point))
                return;

            // Removes both the scene object and its dictionary entry so the cell can be built on
            // again.
            Destroy(objects[point]);
            objects.Remove(point);
        }

        private void Select()
        {
            if (IsUIBlockingPointer())
                return;

            var point = GetHitPoint(Color.red, HitPointType.ObjectPosition);

            if (point == errorVector)
                return;

            if (!ObjectExists(point))
                return;

            // Copies the clicked block's ID into the builder's selection for the next placement.
            levelBuilder.SelectedBlockID = objects[point].GetComponent<BuilderBlock>().blockID;
        }

        private void Properties()
        {
            if (IsUIBlockingPointer())
                return;

            var point = GetHitPoint(Color.red, HitPointType.ObjectPosition);

            if (point == errorVector)
                return;

            if (!ObjectExists(point))
                return;

            var block = objects[point].GetComponent<BuilderBlock>();

            UpdateProperties(block, point);
        }

        private void UpdateProperties(BuilderBlock block, Vector3 point)
        {
            // Block IDs 13, 14 and 16 get their own property groups; every other ID gets the
            // standard view.
            var propertiesType = block.blockID switch
            {
                13 => LevelBuilderPropertiesPanel.PropertiesType.Teleporter,
                14 => LevelBuilderPropertiesPanel.PropertiesType.SpeedChanger,
                16 => LevelBuilderPropertiesPanel.PropertiesType.LightController,
                _ => LevelBuilderPropertiesPanel.PropertiesType.Standard
            };

            propertiesPanelInfo.SetContent(propertiesType, block, point);
            propertiesPopup.Show();
        }

        #endregion

        private bool IsUIBlockingPointer() => eventSystem.IsPointerOverGameObject();
    }
}
