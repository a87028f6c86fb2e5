/*
 * Builds a procedural road mesh along a cubic bezier that runs from a start point to endPos, with
 * two handles, both in the editor and at runtime. updateAll runs a fixed pipeline. updateBezier
 * samples lengthSegs + 1 spine points. updateSides calls doSideStrip for each band, row and spine
 * index to fill the public vertex lists. generateStrips joins those lists into one left-to-right
 * cross-section per spine point. updateMesh turns the strips and feature lists into quads through
 * RoadUVs.setTri and RoadUVs.setUV, assigns the mesh to the MeshFilter and MeshCollider, and
 * optionally builds a side trigger mesh on a child object. Roads link through lastRoad and
 * nextRoad, and updateStart and updateEnd copy the facing end's values across each joint so the
 * cross-sections match. Shared state includes the light children in myLights and the static
 * tunnelBeamCorner, which chooses the beam corner for each tunnel-beam call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeshCore {
    /// <summary>
    /// Unity runs this component's messages, Reset included, while editing, so geometry and child
    /// objects are built in the editor. The component owns its generated mesh, the light children
    /// in myLights and the optional triggerObject. Each public update entry point returns at once
    /// while DISABLE_UPDATES is set.
    /// </summary>
    [ExecuteInEditMode]
    public class MCRoad : MonoBehaviour {

		// toggle off updates for performance
		public bool DISABLE_UPDATES;
		// myID: the internal ID used for naming the road
		// individual sections of the road system will have different ID numbers
		public int myID;

		/// <summary>
		/// Every update method checks this first; while it is true, the spine, side lists, strips
		/// and mesh all keep whatever they last held.
		/// </summary>
		public bool ANY_DISABLE { get {return DISABLE_UPDATES;} }
		public bool addBottom; // Add a bottom to the road piece (if you can see it, or for thickness)
		public bool addCaps; // Add a cap to the start of the road even if it's freestanding (good for bridges)
		public bool addEndCaps; //  Add a cap to the end of the road even if it's freestanding (good for bridges)
		/// <summary>
		/// Set the first time Reset does its work, so later Reset calls leave the handles as they
		/// are.
		/// </summary>
		private bool initialSet;

		/// <summary>
		/// Width of one lane row. doSideStrip blends each Start/End pair by the row fraction
		/// iSegment / lengthSegs. With lengthSegs 8, spine index 2 uses 0.25 * End + 0.75 * Start.
		/// </summary>
		[Space(4)][Header("Widths")]public float segmentWidthStart = 1.4f; // Road width
		public float segmentWidthEnd = 1.4f; // Road width
		/// <summary>
		/// -1 is a sentinel. While both right values are -1, the right lanes step by
		/// segmentWidthStart/End. Once either differs from -1, right lane rows step by the blended
		/// pair of these two instead.
		/// </summary>
		public float segmentWidthRightStart = -1; // Left: Street Width
		public float segmentWidthRightEnd = -1; // Right: road width
		/// <summary>
		/// Width of each centre row, stepped outward from the spine once per row.
		/// </summary>
		public float carriageWidthStart = 0.2f; // If using double-ended skins, adjust the middle width
		public float carriageWidthEnd = 0.2f;

		/// <summary>
		/// The spine gets lengthSegs + 1 points, so every band mesh has lengthSegs rows of quads; 8
		/// gives 9 cross-sections and 8 quad rows.
		/// </summary>
		[Space(4)][Header("Num Segs")]public int lengthSegs = 8; // How many segments along the road?
		// Number of groups of cross-segments 
		public int numSegs_CenterLeft = 1;
		public int numSegs_CenterRight = 1;
		public int numSegs_LaneLeft = 1;
		public int numSegs_LaneRight = 1;
		public int numSegs_SidewalkLeft = 3;
		public int numSegs_SidewalkRight = 3;
		public int numSegs_GroundLeft = 1;
		public int numSegs_GroundRight = 1;
		/// <summary>
		/// A raised sidewalk lifts its inner rows by the sidewalk height and turns its first and
		/// last rows into vertical steps with no width; a lowered one follows a plain sine bump.
		/// updateMesh also uses this flag to give the innermost sidewalk quad the step skin.
		/// </summary>
		[Space(4)][Header("Sidewalk Params")]public bool leftSidewalkRaised = true;
		public bool rightSidewalkRaised = true;

		public float sidewalkHeightStart = 0.2f;
		public float sidewalkHeightEnd = 0.2f;
		public float sidewalkWidthStart = 0.4f;
		public float sidewalkWidthEnd = 0.4f;


		/// <summary>
		/// Each end's ground height is applied one of two ways. While its relative flag is true, it
		/// is added along the road's up axis together with the other band offsets. While false, it
		/// is added later as a plain local Y shift on TYPE_GROUND_5 points only. Example: with
		/// groundRelativeStart true and groundRelativeEnd false, the start weight moves points
		/// along up and the end weight along Y.
		/// </summary>
		[Space(4)][Header("Ground Params")]public bool groundRelativeStart = true; // relative means the height is
		public bool groundRelativeEnd = true; // added to end depth
		/// <summary>
		/// updateSides copies the Y of each ground row's last spine point onto every earlier point
		/// in that row, so the whole outer edge sits at the end height.
		/// </summary>
		public bool groundDirectToEnd; // all subsequent verts lock to end height with curved sides (for tall dropoff structures, to not look crappy)

		/// <summary>
		/// Extra outward distance added once, after all ground row widths.
		/// </summary>
		public float groundOffsetStart;
		public float groundOffsetEnd;
		public float groundHeightStart;
		public float groundHeightEnd;
		public float groundWidthStart = 0.2f;
		public float groundWidthEnd = 0.2f;

		/// <summary>
		/// These flags only decide whether updateMesh emits barrier faces; updateSides always fills
		/// the two bottom rows and two top rows for both sides.
		/// </summary>
		[Space(4)][Header("Barrier Params")]public bool barrierLeft; // Is there a barrier on the left?
		public bool barrierRight; // Is there a barrier on the right?
		public float barrierHeightBottomStart = 0.2f;
		public float barrierHeightBottomEnd = 0.2f;
		public float barrierHeightTopStart = 1;
		public float barrierHeightTopEnd = 1;
		public float barrierWidthBottomStart = 0.05f;
		public float barrierWidthBottomEnd = 0.05f;
		public float barrierWidthTopStart = 0.05f;
		public float barrierWidthTopEnd = 0.05f;
		public float barrierOffsetStart; // From center line
		public float barrieroffsetEnd; // From center line
		/// <summary>
		/// Each enabled side adds one box per spine point to leftRightPostBottomsTops and to
		/// numCubes, placed at the barrier position plus postOffset.
		/// </summary>
		[Space(4)][Header("Barrier Posts / Supports")]public bool leftBarrierPosts; // Posts on the left side (good for left-side guard rails)
		public bool rightBarrierPosts; // Posts on the right side (good for right-side guardrails)
		public float postOffsetStart = 0.1f;
		public float postOffsetEnd = 0.1f;
		public float postWidth = 0.1f;
		public float postHeightBottomStart;
		public float postHeightBottomEnd;
		/// <summary>
		/// The post top height is added to the blended barrier top height, so the default -0.05
		/// puts each post top 0.05 below the barrier top. The post bottom height instead replaces
		/// the barrier bottom height.
		/// </summary>
		public float postHeightTopStart = -0.05f;
		public float postHeightTopEnd = -0.05f;
		/// <summary>
		/// Count of boxes (posts and middle supports) built by updateSides. Each box is eight
		/// consecutive points in leftRightPostBottomsTops, four bottom corners then four top
		/// corners, and updateMesh reserves 24 vertices per box.
		/// </summary>
		private int numCubes;
		[Space(4)][Header("Tunnel (Main)")]public bool hasTunnel;
		/// <summary>
		/// When true, the ring of tunnel points is turned by half a segment, 45 degrees with 4
		/// segments, so two points share the top and form a flat face between them.
		/// </summary>
		public bool tunnelHasFlatTop = true; // Corner/flat flip (sides)
		public int numTunnelSegments= 4;
		/// <summary>
		/// -1 turns the flipped skin off. Any other value is clamped to at least 1 in updateMesh,
		/// and tunnel segments whose index modulo the spacing equals tunnelFlippedSkinOffset get
		/// flipped UVs. Example: spacing 2 with offset 0 flips segments 0 and 2.
		/// </summary>
		public int tunnelFlippedSkinSpacing = -1; // do skin N then flipped N (inner)
		public int tunnelFlippedSkinOffset; // when does the skins start
		/// <summary>
		/// Width and height scale the cosine and sine parts of the tunnel radius. The base radius
		/// is the lateral distance doSideStrip reaches at the first sidewalk row. With defaults
		/// that is 0.2 + 1.4 = 1.6, so the horizontal radius is 1.6 * 1.24.
		/// </summary>
		public float tunnelWidthStart = 1.24f;
		public float tunnelWidthEnd = 1.24f;
		public float tunnelHeightStart = 1;
		public float tunnelHeightEnd = 1;
		/// <summary>
		/// The outer shell scales the inner point offsets by 1 + thickness, so 0.05 makes it 5
		/// percent larger.
		/// </summary>
		public float tunnelThicknessStart = 0.05f;
		public float tunnelThicknessEnd = 0.05f;
		public float tunnelStartRotation;
		public float tunnelEndRotation;
		public float tunnelOffsetStartX;
		public float tunnelOffsetEndX;
		/// <summary>
		/// These Z offsets lengthen, or when negative shorten, the first and last segment of each
		/// inner or outer tunnel strip along its own direction, after the points are built.
		/// </summary>
		public float tunnelOffsetStartZInner;
		public float tunnelOffsetStartZOuter;
		public float tunnelOffsetEndZInner;
		public float tunnelOffsetEndZOuter;
		public float tunnelOffsetStartY = 0.8f;
		public float tunnelOffsetEndY = 0.8f;
		[Space(4)][Header("Tunnel (Lengthwise Beams)")]public bool hasTunnelBeams;
		/// <summary>
		/// Beam angles add the half-segment turn when this is false, the opposite sense from the
		/// tunnel and ring flags.
		/// </summary>
		public bool tunnelBeamFlatTop = true; // corner flip
		public int tunnelBeamSegments = 4;
		public float tunnelBeamWidthStart = 1;
		public float tunnelBeamWidthEnd = 1;
		public float tunnelBeamHeightStart = 1;
		public float tunnelBeamHeightEnd = 1;
		/// <summary>
		/// Used as an angle in radians: each beam spans from angle - thickness/2 to angle +
		/// thickness/2 around the tunnel, so the default 2 gives a 2-radian span.
		/// </summary>
		public float tunnelBeamThicknessStart = 2;
		public float tunnelBeamThicknessEnd = 2;
		/// <summary>
		/// Added to the base radius, unscaled by beam width or height, to find the point the outer
		/// beam corners are pushed toward.
		/// </summary>
		public float tunnelBeamDepthStart = 0.44f;
		public float tunnelBeamDepthEnd = 0.44f;
		public float tunnelBeamsStartRotation;
		public float tunnelBeamsEndRotation;
		public float tunnelBeamOffsetStartX;
		public float tunnelBeamOffsetEndX;
		public float tunnelBeamOffsetStartY = 0.8f;
		public float tunnelBeamOffsetEndY = 0.8f;
		public bool flattenTunnelBeamStarts; // flatten front beam segments
		public bool flattenTunnelBeamEnds; // flatten back beam segments
		[Space(4)][Header("Tunnel (Ring Beams)")]public bool hasTunnelRings;
		public bool tunnelRingFlatTop = true;
		public int tunnelRingSegments = 4;
		/// <summary>
		/// A ring is built at spine index i2 only where i2 % tunnelRingSpacing equals
		/// tunnelRingOffset. updateMesh clamps the spacing to at least 1 and the offset to spacing
		/// - 1. Example: spacing 3 with offset 1 puts rings at indices 1, 4 and 7.
		/// </summary>
		public int tunnelRingSpacing = 1;
		public int tunnelRingOffset;
		public float tunnelRingWidthStart = 1;
		public float tunnelRingWidthEnd = 1;
		public float tunnelRingHeightStart = 1;
		public float tunnelRingHeightEnd = 1;
		public float tunnelRingThicknessStart = 0.05f;
		public float tunnelRingThicknessEnd = 0.05f;
		/// <summary>
		/// Half-length of each ring along the tunnel: its faces reach ringLength before and after
		/// the spine point, blended by row fraction.
		/// </summary>
		public float tunnelRingLengthStart = 0.42f;
		public float tunnelRingLengthEnd = 0.42f;
		public float tunnelRingStartRotation;
		public float tunnelRingEndRotation;
		public float tunnelRingOffsetStartX;
		public float tunnelRingOffsetEndX;
		public float tunnelRingOffsetStartY = 0.8f;
		public float tunnelRingOffsetEndY = 0.8f;
		[Space(4)][Header("Middle Supports")]public bool hasMiddleSupports; // (usually bridges)
		public bool middleSupportsVertical; // Align struts within the middle supports (usually bridges)
		/// <summary>
		/// Supports go on spine indices where index % spacing equals offset. updateSides clamps
		/// both fields in place, the spacing to at least 1 and the offset to spacing - 1. The
		/// defaults 2 and 1 put supports at indices 1, 3, 5 and 7 of a 9-point spine.
		/// </summary>
		public int middleSupportSpacing = 2;
		public int middleSupportOffset = 1;
		public float middleSupportHeight = 1;
		public float middleSupportWidth = 0.2f;
		/// <summary>
		/// -1 makes each support's half-depth equal to half its width; any other value is used
		/// directly as the half-depth, not the full depth.
		/// </summary>
		public float middleSupportDepth = -1;
		public float middleSupportYOffsetStart;
		public float middleSupportYOffsetEnd;
		[Space(4)][Header("Outer Trigger")]public bool useSideColliderLeft = false; // width of outer trigger: hasn't been tested in a while, but should work (IF things have changed)
		public bool useSideColliderRight = false; // width of outer trigger: hasn't been tested in a while, but should work (IF things have changed)
		public bool sideColliederTrigger = true; // Other objects can pass through the side colliders, but you can detect a hit
		public bool renderSideCollider = false; // shows the side colliders if not using a trigger (DEBUG USE)
		public Vector3 sideColliderScale = Vector3.one; // To adjust the size of the collider itself (NOTE: scale is pretty broken, so don't rely on this)
		/// <summary>
		/// Read only when inheritLayerFromParent is false. Nothing in this class sets that field to
		/// false, so the trigger takes this object's layer.
		/// </summary>
		public LayerMask sideColliderLayer; // Set the side collider collision layer to block other objects with the wrong layer from seeing it, or be on a specific layer to interact with it
		private bool inheritLayerFromParent = true; // to minimise interference with other road-pieces
		public string sideColliderTag = "Untagged"; // Just in case you need side colliders to have a specific tag
		private bool inheritTagFromParent = true; // to minimise interference with other road-pieces
		/// <summary>
		/// Trigger heights replace the height offset outright. Widths step outward per trigger row,
		/// and triggerOffset adds to a base lateral distance that already includes the centre, the
		/// lanes and the first sidewalk row.
		/// </summary>
		public float triggerBottomStart;
		public float triggerBottomEnd;
		public float triggerWidthStart = 1f;
		public float triggerWidthEnd = 1f;
		public float triggerTopStart = 28;
		public float triggerTopEnd = 28;
		public float triggerOffsetStart = 2; // relative to you
		public float triggerOffsetEnd = 2; // relative to you
		/// <summary>
		/// Created as a child named road_trigger when a side collider is first needed, and
		/// destroyed by updateMesh once both side colliders are off.
		/// </summary>
		public GameObject triggerObject;
		[Space(4)][Header("Side Objects")]public bool sideObjectsLeft; // If any side objects (e.g. lights) are necessary on the left
		public bool sideObjectsRight; // if any side objects (e.g. lights) are necessary on the right
		public bool sideObjectsRelativeAngle = true; // if placing lights relative to the tunnel angle or the world angle
		public int sideObjectsSpacing = 2; // if placing lights at some fixed interval
		public int sideObjectsOffset = 1; // to give finer control over light placement
		public float sideObjectsWidthStart = 0.4f;
		public float sideObjectsWidthEnd = 0.4f;
		/// <summary>
		/// Index of the next light for doSideStrip to place. updateSides advances it in the same
		/// left-then-right order it used to count lights, so each spine point's lights map to
		/// consecutive entries.
		/// </summary>
		private int currentLight;
		/// <summary>
		/// No count can equal -1, so this starting value makes the first updateSides create the
		/// light children.
		/// </summary>
		private int lastNumLights = -1;
		private int currentNumLights = -1;
		/// <summary>
		/// Cloned once per light when set; otherwise each light is an empty GameObject.
		/// </summary>
		public GameObject prototypeLight;

			[HideInInspector]public MCRoadBez currentBezier;

		// FOR SIDE OBJECTS (e.g. Lights):
		// From c inward to outer, in order
		[HideInInspector]public List<List<Vector3>> groundSeamSegs = new List<List<Vector3>>();
		/// <summary>
		/// Filled only while skinDouble_Bottom is set, like groundSeamSegs; generateStrips reads
		/// them only under the same flag.
		/// </summary>
		[HideInInspector]public List<List<Vector3>> underLeftCarriageSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> underRightCarriageSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> leftCarriageSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> rightCarriageSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> leftSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> rightSegs = new List<List<Vector3>>();
		/// <summary>
		/// Spine points from updateBezier, lengthSegs + 1 of them; its Count is the N used by every
		/// later loop.
		/// </summary>
		[HideInInspector]public List<Vector3> spineSegs = new List<Vector3>();
		/// <summary>
		/// Only the first entry is ever added, taken from transform.up.
		/// </summary>
		[HideInInspector]public List<Vector3> spineUps = new List<Vector3>();
		[HideInInspector]public List<Vector3> spineForwards = new List<Vector3>();
		/// <summary>
		/// Entry 0 is transform.right. Each later entry is the cross product of this point's
		/// forward with the previous forward, so it is zero on a straight stretch and is not
		/// normalized.
		/// </summary>
		[HideInInspector]public List<Vector3> spineRights = new List<Vector3>();
		[HideInInspector]public List<List<Vector3>> leftSidewalkSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> rightSidewalkSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> leftGroundSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> rightGroundSegs = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> leftBarrierTops = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> leftBarrierBottoms = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> rightBarrierTops = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> rightBarrierBottoms = new List<List<Vector3>>();
		/// <summary>
		/// Flat list of box corners, eight per box. The posts and supports for one spine index are
		/// appended together before the next index, bottom four corners before top four.
		/// </summary>
		[HideInInspector]public List<Vector3> leftRightPostBottomsTops = new List<Vector3>();
		[HideInInspector]public List<List<Vector3>> leftTriggerTops = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> leftTriggerBottoms = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> rightTriggerTops = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> rightTriggerBottoms = new List<List<Vector3>>();
		/// <summary>
		/// One list per tunnel segment, each holding one point per spine index.
		/// </summary>
		[HideInInspector]public List<List<Vector3>> tunnelStrips = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> tunnelStripsOuter = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> tunnelRings = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> tunnelRingsOuter = new List<List<Vector3>>();
		/// <summary>
		/// Beam corners per beam segment. BL and BR are the two base corners; TL and TR are the
		/// corners pushed outward by the beam depth.
		/// </summary>
		[HideInInspector]public List<List<Vector3>> beamStripsBL = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> beamStripsBR = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> beamStripsTL = new List<List<Vector3>>();
		[HideInInspector]public List<List<Vector3>> beamStripsTR = new List<List<Vector3>>();
		[HideInInspector]public List<GameObject> myLights = new List<GameObject>();


		// For meshing, also from c outwards, but the actual bezier path
		public List<List<Vector3>> strips = new List<List<Vector3>>();
		public List<List<Vector3>> trigStrips = new List<List<Vector3>>();

		/// <summary>
		/// When true, interior cross-sections take their frame from a blend of startRotation and
		/// endRotation by row fraction, instead of from the look rotation along the spine.
		/// </summary>
		public bool loop_smoothing = true;
		public bool force_end_angle = true;
		/// <summary>
		/// updateStart saves endPos here and sets repositionEnd; the next updateBezier writes it
		/// back into endPos before sampling the curve.
		/// </summary>
		private Vector3 repositionEndPosition = Vector3.zero;
		/// <summary>
		/// When set, the row index modulo UVSlideScale is passed to RoadUVs.setUV. UVSlideScale is
		/// then used as a modulus and must not be 0.
		/// </summary>
		public bool UVSlide = false;
		public int UVSlideScale = 1;
		/// <summary>
		/// Neighbours in a road chain; updateAll(true) pushes this road's ends into them and pulls
		/// matching values back.
		/// </summary>
		public MCRoad nextRoad = null;
		public MCRoad lastRoad = null;
		private bool repositionEnd;


		// End Rotation of roads must match up!
		// Rotation of corresponding attachment points must be the same
		// do fixAngle a lot
		// Rotation degrees will usually be the same
		// But the PHYSICAL angle of rotation is what matters, and is always negative e.g. -45

		public bool skinRotate_Center = false;
		public bool skinRotate_Lane = false;
		public bool skinRotate_Sidewalk = false;
		public bool skinRotate_Ground = false;
		public bool skinRotate_Other = false;
		public bool skinRotate_Bottom = false;

		public bool skinDouble_Bottom = false; // Enables a double-layer of road (e.g. for one sided ground)
		public bool skinFlip_Bottom_Normals = false;
		public bool skinRotate_Cubes = false;
		public bool skinRotate_Barrier = false;
		public bool skinRotate_Tunnel = false;
		public bool skinRotate_TunnelBeams = false;
		public bool skinRotate_TunnelRings = false;

		/// <summary>
		/// Each skin picks the texture region RoadUVs.setUV writes for one kind of quad; updateMesh
		/// decides which quad gets which skin from its column position in the strip.
		/// </summary>
		public RoadUVs.roadTypes skin_Center = RoadUVs.roadTypes.STRIPES;
		public RoadUVs.roadTypes skin_Lane = RoadUVs.roadTypes.LANE_NOLINES;
		public RoadUVs.roadTypes skin_Step = RoadUVs.roadTypes.PLAIN; // first segment above ground level
		public RoadUVs.roadTypes skin_Sidewalk = RoadUVs.roadTypes.STRIPES;
		public RoadUVs.roadTypes skin_Ground = RoadUVs.roadTypes.GROUND;
		public RoadUVs.roadTypes skin_Other = RoadUVs.roadTypes.PLAIN; // Left and right, have them at your levels, or anything in between
		public RoadUVs.roadTypes skin_Bottom = RoadUVs.roadTypes.LANE_NOLINES;
		public RoadUVs.roadTypes skin_Caps = RoadUVs.roadTypes.STRIPES;
		public RoadUVs.roadTypes skin_Cubes = RoadUVs.roadTypes.WARNING;
		public RoadUVs.roadTypes skin_Barrier = RoadUVs.roadTypes.STRIPES;
		public RoadUVs.roadTypes skin_Tunnel = RoadUVs.roadTypes.WARNING;
		public RoadUVs.roadTypes skin_TunnelBeams = RoadUVs.roadTypes.STRIPES;
		public RoadUVs.roadTypes skin_TunnelRings = RoadUVs.roadTypes.STRIPES;
		public RoadUVs.roadTypes skin_Trigger; // though this doesn't actually show up.
		public bool skinRotate_Step = true;
		public float skinWidth_Center = 0.88f; // Leave this at .88f
		public float skinWidth_Lane = 1;
		public float skinWidth_Step = 0.2f;
		public float skinWidth_Sidewalk = 1;
		public float skinWidth_Ground = 1;
		public float skinWidth_Tunnel = 1;
		public float skinWidth_TunnelBeams = 1;
		public float skinWidth_TunnelRings = 1;
		/// <summary>
		/// When false, lane quads pass skipMiddle -1 on the left and 1 on the right to
		/// RoadUVs.setUV.
		/// </summary>
		public bool skinDouble_Lane = true;
		public bool skinFlip_Ground_Right = true; // flipped left ground
		public bool skinRotate_Caps = true;
		public bool skinRotate_Trigger;

		/// <summary>
		/// Chooses where the start point lives. In standalone mode the start is the transform's own
		/// position and _startPos is held at zero. Otherwise the start is _startPos in local space
		/// and the transform is reset to the origin with no rotation. updateAll also zeroes the
		/// transform's local rotation whenever this is false.
		/// </summary>
		public bool standalone_mode = true;
		public string prefix = "rd_";
		/// <summary>
		/// Spine point at index lengthSegs - 1, refreshed by updateBezier; exitVector and
		/// exitVectorWorld are measured from it.
		/// </summary>
		private Vector3 _penultimatePos = new Vector3(0,0,8);
		public Vector3 _startPos = Vector3.zero;

		/// <summary>
		/// The end point and both handles are local to this transform.
		/// </summary>
		public Vector3 endPos = new Vector3(0,0,20);
		public Vector3 handle1Pos = new Vector3(0,0,6);
		public Vector3 handle2Pos = new Vector3(0,0,14);

		/// <summary>
		/// Euler angles in degrees. endRotation and startRotation read them in (slope, turn, bank)
		/// order, and their setters store each one through fixAngle.
		/// </summary>
		[Space(4)][Header("Rotation")]public float slopeStart = 0;
		public float slopeEnd = 0;
		public float turnStart = 0;
		public float turnEnd = 0;
		public float bankStart = 0;
		public float _bankEnd = 0;

		/// <summary>
		/// generateStrips lifts every cross-section except the first, the last and the middle one
		/// by this much along local Y.
		/// </summary>
		public float zigzagMiddleSegs = 0;
		/// <summary>
		/// Added outward after the sidewalk rows.
		/// </summary>
		public float sidewalkOffsetStart = 0;
		public float sidewalkOffsetEnd = 0;

		/// <summary>
		/// The setter splits the rotation into Euler angles and stores each through fixAngle, so a
		/// Y angle read as 270 is stored as turnEnd -90.
		/// </summary>
		public Quaternion endRotation
		{
			get {return Quaternion.Euler(new Vector3(slopeEnd, turnEnd, bankEnd)); }
			set {
				slopeEnd = fixAngle(value.eulerAngles.x);
				turnEnd = fixAngle(value.eulerAngles.y);
				bankEnd = fixAngle(value.eulerAngles.z);
			}
		}
		public Quaternion startRotation
		{
			get {return Quaternion.Euler(new Vector3(slopeStart, turnStart, bankStart)); }
			set {
				slopeStart = fixAngle(value.eulerAngles.x);
				turnStart = fixAngle(value.eulerAngles.y);
				bankStart = fixAngle(value.eulerAngles.z);
			}
		}

		/// <summary>
		/// Writes endRotation into the helper tempTransform, creating that object if needed, and
		/// returns the product of its rotation and this transform's rotation.
		/// </summary>
		public Quaternion startRotationInverse
		{
			get
			{
				tempTransform.rotation = endRotation;
				return tempTransform.rotation * transform.rotation;
			}
		}

		void Start()
		{

		}
		/// <summary>
		/// Unity calls Reset when the component is added or reset. The handles become 0.33 and 0.66
		/// of the start-to-end offset, so with the default end (0,0,20) they land at (0,0,6.6) and
		/// (0,0,13.2). These are offsets from the origin, so they lie on the segment only while
		/// startPos is zero.
		/// </summary>
		void Reset()
		{
			if( ANY_DISABLE ) return;
			if( !initialSet ) {
				initialSet = true;
				Vector3 diff = (endPos - startPos);
				handle1Pos = diff * 0.33f;
				handle2Pos = diff * 0.66f;
				updateBezier();
				updateSides();
			}
		}
		/// <summary>
		/// Walks back through lastRoad to the first road, numbers it 0 and renumbers forward from
		/// there. Example: called on the last of three linked roads, the chain gets IDs 0, 1 and 2.
		/// The second and third are renamed prefix + RoadSection_1 and prefix + RoadSection_2; the
		/// first keeps its name because it has no lastRoad.
		/// </summary>
		public void updateIDs()
		{
			MCRoad firstRoad = findLowest(this);
			Debug.Log("First road in chain = " + firstRoad);
			firstRoad.myID = 0;
			firstRoad.getIDFromPrevious();
		}
		/// <summary>
		/// Takes the previous road's ID plus one and renames this object. Recursion reaches a next
		/// road only when its myID is -1, which findLowest sets on the caller of updateIDs and on
		/// the roads behind it. Roads after that caller therefore keep their IDs.
		/// </summary>
		public void getIDFromPrevious()
		{
			if( lastRoad != null ) {
				myID = lastRoad.myID + 1;
				name = prefix + "RoadSection_" + myID;
			}
			if( nextRoad != null )
			{
				if( nextRoad.myID == -1 ) {
					nextRoad.getIDFromPrevious();
				}
			}
		}
		/// <summary>
		/// Marks each visited road with myID -1 on the way back and stops at a road already marked,
		/// so a closed loop of roads ends the walk instead of recursing forever.
		/// </summary>
		public MCRoad findLowest(MCRoad inRoad)
		{
			if( inRoad.myID == -1 ) return inRoad;
			inRoad.myID = -1;
			if( inRoad != null && inRoad.lastRoad != null )
			{
				return inRoad.findLowest(inRoad.lastRoad);
			}
			else return inRoad;
		}
		/// <summary>
		/// Snaps this road's start to the previous road's end: the world start position, the
		/// rotation and the listed Start fields are copied from the matching End fields. roadRot is
		/// this transform's rotation relative to the previous road's; removing it expresses that
		/// road's end frame in this road's frame. updateAll(false) then rebuilds only this road, so
		/// the neighbours are not asked to update again.
		/// </summary>
		public void updateStart()
		{
			if( ANY_DISABLE ) return;
			if( lastRoad != null ) {
				// Keeps endPos in place: updateBezier restores this saved value after the start
				// has moved.
				repositionEnd = true;
				repositionEndPosition = endPos;
				worldStartPos = lastRoad.worldEndPos;
				Quaternion roadRot = Quaternion.Inverse(lastRoad.transform.rotation) * transform.rotation;
				startRotation = lastRoad.endRotation * Quaternion.Inverse(roadRot);
				segmentWidthStart = lastRoad.segmentWidthEnd;
				sidewalkHeightStart = lastRoad.sidewalkHeightEnd;
				sidewalkWidthStart = lastRoad.sidewalkWidthEnd;
				sidewalkOffsetStart = lastRoad.sidewalkOffsetEnd;
				groundHeightStart = lastRoad.groundHeightEnd;
				groundWidthStart = lastRoad.groundWidthEnd;
				groundOffsetStart = lastRoad.groundOffsetEnd;
				triggerBottomStart = lastRoad.triggerBottomEnd;
				triggerTopStart = lastRoad.triggerTopEnd;
				triggerOffsetStart = lastRoad.triggerOffsetEnd;
				triggerWidthStart = lastRoad.triggerWidthEnd;
				tunnelWidthStart = lastRoad.tunnelWidthEnd;
				tunnelHeightStart = lastRoad.tunnelHeightEnd;
				tunnelThicknessStart = lastRoad.tunnelThicknessEnd;
				tunnelOffsetStartX = lastRoad.tunnelOffsetEndX;
				tunnelOffsetStartY = lastRoad.tunnelOffsetEndY;
				barrierHeightBottomStart = lastRoad.barrierHeightBottomEnd;
				barrierHeightTopStart = lastRoad.barrierHeightTopEnd;
				barrierOffsetStart = lastRoad.barrieroffsetEnd;
				barrierWidthBottomStart = lastRoad.barrierWidthBottomEnd;
				barrierWidthTopStart = lastRoad.barrierWidthTopEnd;
				postOffsetStart = lastRoad.postOffsetEnd;
				postHeightBottomStart = lastRoad.postHeightBottomEnd;
				postHeightTopStart = lastRoad.postHeightTopEnd;
				renderSideCollider = lastRoad.renderSideCollider;
				updateAll(false);
			}
		}
		/// <summary>
		/// Mirror of updateStart for the far end. bankEnd is set from nextRoad.bankStart directly,
		/// replacing the value the endRotation setter derived. Fields with no line here, such as
		/// the carriage widths and the tunnel beam and ring settings, are not matched across the
		/// joint.
		/// </summary>
		public void updateEnd()
		{
			if( ANY_DISABLE ) return;
			if( nextRoad != null ) {
				worldEndPos = nextRoad.worldStartPos;
				Quaternion roadRot = Quaternion.Inverse(nextRoad.transform.rotation) * transform.rotation;
				endRotation = nextRoad.startRotation * Quaternion.Inverse(roadRot);
				bankEnd = nextRoad.bankStart;
				segmentWidthEnd = nextRoad.segmentWidthStart;
				sidewalkHeightEnd = nextRoad.sidewalkHeightStart;
				sidewalkWidthEnd = nextRoad.sidewalkWidthStart;
				sidewalkOffsetEnd = nextRoad.sidewalkOffsetStart;
				groundHeightEnd = nextRoad.groundHeightStart;
				groundWidthEnd = nextRoad.groundWidthStart;
				groundOffsetEnd = nextRoad.groundOffsetStart;
				triggerBottomEnd = nextRoad.triggerBottomStart;
				triggerTopEnd = nextRoad.triggerTopStart;
				triggerOffsetEnd = nextRoad.triggerOffsetStart;
				triggerWidthEnd = nextRoad.triggerWidthStart;
				tunnelWidthEnd = nextRoad.tunnelWidthStart;
				tunnelHeightEnd = nextRoad.tunnelHeightStart;
				tunnelThicknessEnd = nextRoad.tunnelThicknessStart;
				tunnelOffsetEndX = nextRoad.tunnelOffsetStartX;
				tunnelOffsetEndY = nextRoad.tunnelOffsetStartY;
				barrierHeightBottomEnd = nextRoad.barrierHeightBottomStart;
				barrierHeightTopEnd = nextRoad.barrierHeightTopStart;
				barrieroffsetEnd = nextRoad.barrierOffsetStart;
				barrierWidthBottomEnd = nextRoad.barrierWidthBottomStart;
				barrierWidthTopEnd = nextRoad.barrierWidthTopStart;
				postOffsetEnd = nextRoad.postOffsetStart;
				postHeightBottomEnd = nextRoad.postHeightBottomStart;
				postHeightTopEnd = nextRoad.postHeightTopStart;
				renderSideCollider = nextRoad.renderSideCollider;
				updateAll(false);
			}
		}

		/// <summary>
		/// exitVector runs from the second-to-last spine point to the end, the direction in which
		/// the last quad row leaves.
		/// </summary>
		public Vector3 penultimatePos {get {return _penultimatePos; }}
		public Vector3 penulatimatePosWorld {get {return transform.TransformPoint(_penultimatePos);}}
		public Vector3 exitVector {get {return endPos - _penultimatePos;}}
		public Vector3 exitVectorWorld {get {return worldEndPos - penulatimatePosWorld;}}

		/// <summary>
		/// Alias for standalone_mode; when it is false, updateAll zeroes the transform's local
		/// rotation.
		/// </summary>
		public bool allow_invalid_angles
		{
			get {return standalone_mode;}
			set {standalone_mode = value;}
		}

		/// <summary>
		/// In standalone mode, reading gives the transform position and writing moves the
		/// transform. Otherwise the value converts through TransformPoint and goes through the
		/// startPos setter.
		/// </summary>
		public Vector3 worldStartPos
		{
			get {
				return standalone_mode ? transform.position : transform.TransformPoint(startPos);
			}
			set {
				if( standalone_mode )
				{
					_startPos = Vector3.zero;
					Debug.Log("pos being set " + value);
					transform.position = value;
				}
				else
				{
					startPos = transform.InverseTransformPoint(value);
				}
			}
		}
		/// <summary>
		/// Outside standalone mode the setter stores the value and then puts the transform at the
		/// world origin with zero rotation, so local and world space coincide when no parent scales
		/// it. The scale check compares only magnitudes with that of (1,1,1), about 1.732.
		/// </summary>
		public Vector3 startPos
		{
			get {return standalone_mode ? Vector3.zero : _startPos; }
			set {
				if( standalone_mode )
				{
					_startPos = Vector3.zero;
					Debug.Log("Setting startPos has no effect in standalone mode. Please use worldStartPos");
				}
				else
				{
					_startPos = value;
					if( !Mathf.Approximately(transform.lossyScale.magnitude, Vector3.one.magnitude) ) {
						Debug.LogError("MCRoad: Don't scale me! Please ensure all parents are 1,1,1");
					}
					transform.eulerAngles = Vector3.zero;
					transform.position = Vector3.zero;
				}
			}
		}
		/// <summary>
		/// Converts endPos through this transform; one road's worldEndPos feeds the next road's
		/// worldStartPos in updateStart.
		/// </summary>
		public Vector3 worldEndPos
		{
			get {
				return transform.TransformPoint(endPos);
			}
			set {
				endPos = transform.InverseTransformPoint(value);
			}
		}


		/// <summary>
		/// A plain local-to-world conversion of handle1Pos, and back again in the setter.
		/// </summary>
		public Vector3 worldHandle1PosInverse
		{
			get {
				return transform.TransformPoint(handle1Pos);
			}
			set {
				handle1Pos = transform.InverseTransformPoint(value);
			}
		}
		public Vector3 worldHandle2PosInverse
		{
			get {
				return transform.TransformPoint(handle2Pos);
			}
			set {
				handle2Pos = transform.InverseTransformPoint(value);
			}
		}
		public float bankEnd
		{
			get {return _bankEnd; }
			set {
				_bankEnd = value;
			}
		}

		/// <summary>
		/// Runs the build in the order each step needs. The spine comes from updateBezier,
		/// updateSides samples it into side lists, generateStrips assembles strips from those
		/// lists, and updateMesh builds the mesh, also reading numCubes from updateSides. With
		/// updateConnectedRoads true, the neighbours are refreshed afterwards through updateStart
		/// and updateEnd. Those call updateAll(false), so the update spreads only one road in each
		/// direction.
		/// </summary>
		public void updateAll( bool updateConnectedRoads = true )
		{
			if( ANY_DISABLE ) return;

			// Applies only in linked mode, where the startPos setter also expects a transform with
			// no rotation.
			if( !allow_invalid_angles ) transform.localEulerAngles = Vector3.zero;
			Vector3 angle = endRotation.eulerAngles;
			if( force_end_angle )
			{
				angle = new Vector3(angle.x, angle.y, 0);
			}
			else
			{
				angle = new Vector3(0, angle.y, 0);
			}

			updateBezier();
			updateSides();
			generateStrips();
			updateMesh(!updateConnectedRoads);

			// nextRoad takes this road's end as its start and then re-reads its own next road's
			// start; lastRoad takes this road's start as its end.
			if( updateConnectedRoads )
			{
				if( nextRoad ) nextRoad.updateStart();
				if( nextRoad ) nextRoad.updateEnd();
				if( lastRoad ) lastRoad.updateEnd();
			}
			// Both branches destroy the helper object. The null test goes through the
			// tempTransform getter, which creates the object when it is missing, so there is
			// always one to destroy; the next use creates a fresh one.
			if( updateConnectedRoads )
			{
				if( tempTransform != null )
				{
					DestroyImmediate(tempTransform.gameObject);
				}
			}
			else
			{
				if( tempTransform != null )
				{
					DestroyImmediate(tempTransform.gameObject);
				}
			}
		}
		/// <summary>
		/// Samples the curve at evenly spaced parameters i / lengthSegs. Example: lengthSegs 8
		/// gives 9 points at 0, 0.125 and so on up to 1, and the point at 0.875 becomes
		/// _penultimatePos. Each handle is passed to MCRoadBez as an offset from its own endpoint.
		/// </summary>
		public void updateBezier()
		{
			if( ANY_DISABLE ) return;
			if( repositionEnd )
			{
				repositionEnd = false;
				endPos = repositionEndPosition;
			}
			Vector3 endPos2 = endPos;
			currentBezier = new MCRoadBez(startPos, handle1Pos - startPos, handle2Pos - endPos2, endPos2 );
			spineSegs = new List<Vector3>();
			spineUps = new List<Vector3>();
			spineRights = new List<Vector3>();
			spineForwards = new List<Vector3>();
			for (int i = 0; i < lengthSegs + 1; i++)
			{
				float time = (float)i / lengthSegs;
				Vector3 working = currentBezier.pointAtTime(time);
				if( i == lengthSegs - 1 )
				{
					_penultimatePos = working;
				}
				spineSegs.Add(working);
				if( i == 0 )
				{
					// The first frame comes from the transform's axes; each later forward is the
					// normalized difference between consecutive spine points.
					spineUps.Add(transform.up);
					spineForwards.Add(transform.forward);
					spineRights.Add(transform.right);
				}
				else
				{
					Vector3 forward = (working - spineSegs[i-1]).normalized;
					spineForwards.Add(forward);
					Vector3 right = Vector3.Cross(forward, spineForwards[i-1]);
					spineRights.Add(right);
				}
			}
		}
		private Transform _tempTransform;
		/// <summary>
		/// Lazily creates a scene GameObject. Its axes orient the light rotations, the post and
		/// support corners, and startRotationInverse. updateAll destroys it after each build.
		/// </summary>
		public Transform tempTransform
		{
			get
			{
				if( _tempTransform == null )
				{
					_tempTransform = new GameObject("tempTransform").transform;
				}
				return _tempTransform;
			}
		}
		public void checkTemp()
		{
		}
		/// <summary>
		/// Wraps an angle into -180 to 180 inclusive. Examples: 370 becomes 10, 270 becomes -90,
		/// 360 becomes 0, 180 stays 180 and -30 stays -30.
		/// </summary>
		public static float fixAngle( float inAngle )
		{
			while( inAngle > 360 ) inAngle -= 360;
			while( inAngle < 0 ) inAngle += 360;
			if( inAngle > 180 ) inAngle -= 360;
			return inAngle;
		}
		/// <summary>
		/// Closed-form axes of a unit quaternion. This one returns the negation of q *
		/// Vector3.forward, the rotated back axis; Up and Right match q * Vector3.up and q *
		/// Vector3.right.
		/// </summary>
		public static Vector3 Forward(Quaternion q)
		{
			return new Vector3 (-2*(q.x*q.z + q.w*q.y), -2*(q.y*q.z - q.w*q.x), -1 + 2*(q.x*q.x + q.y*q.y));
		}
		public static Vector3 Up(Quaternion q)
		{
			return new Vector3 (2*(q.x*q.y - q.w*q.z), 1 - 2*(q.x*q.x + q.z*q.z), 2*(q.y*q.z + q.w*q.x));
		}
		public static Vector3 Right(Quaternion q)
		{
			return new Vector3 (1-2*(q.y*q.y + q.z*q.z), 2*(q.x*q.y + q.w*q.z), 2*(q.x*q.z - q.w*q.y));
		}


		/// <summary>
		/// Sizes recorded after each updateMesh; lastNumVerts is the length of the vertex array
		/// that was built.
		/// </summary>
		public int lastNumFaces;
		public int lastNumTris;
		public int lastNumVerts;
		/// <summary>
		/// The previous mesh; updateMesh copies its name to the new mesh and destroys it before
		/// assigning the replacement.
		/// </summary>
		public Mesh lastMesh;
		/// <summary>
		/// Set by updateLightmap when a mesh exists; nothing in this class clears it.
		/// </summary>
		public bool awaitingLightmap;

		public Vector3 testHandle = Vector3.one;

		public bool doLightmap=true;
		public bool showWireframe=true;




		/// <summary>
		/// Computes one cross-section point for row hLine at spine index iSegment and appends it to
		/// whichList. Posts and supports append four box corners instead, and lights are moved
		/// rather than appended. inTYPE selects the band, and bands stack: any type at or above
		/// TYPE_CENTER_0 includes centre widths, at or above TYPE_LANE_3 lane widths, and at or
		/// above TYPE_SIDEWALK_4 sidewalk widths. A point's lateral offset is therefore the sum of
		/// every band inside it. The point is the spine point plus up times height plus the lateral
		/// axis times that offset.
		/// </summary>
		public void doSideStrip( int hLine, int iSegment, bool left, List<Vector3> whichList, float inTYPE=0, bool isCarriage = false, bool isNormal=false, bool isSidewalk = false, bool isGround=false)
		{	
			if( ANY_DISABLE ) return;
			// -1 on the left and 1 on the right sets the sign of every lateral step.
			float side = left ? -1 : 1;
			////////////////////////////////
			// Work out the width offsets //
			////////////////////////////////
			// This is pretty much the same as it was, except (for rows) we need a number of rows
			float depth = lengthSegs;
			// Row fraction used to blend every Start/End pair below; clamped at 1 so that indices
			// past lengthSegs use the End values.
			float percent = iSegment / depth;
			if( percent > 1 ) percent = 1;
			float inverse_percent = 1-percent;
			float working_Bank = percent * bankEnd + inverse_percent * bankStart;
			float working_width = percent * segmentWidthEnd + inverse_percent * segmentWidthStart;
			float working_width2 = percent * segmentWidthRightEnd + inverse_percent * segmentWidthRightStart;
			float working_sidewalk_offset = percent * sidewalkOffsetEnd + inverse_percent * sidewalkOffsetStart;
			float working_sidewalk_width = percent * sidewalkWidthEnd + inverse_percent * sidewalkWidthStart;
			float working_ground_height = percent * groundHeightEnd + inverse_percent * groundHeightStart;
			float working_ground_offset = percent * groundOffsetEnd + inverse_percent * groundOffsetStart;
			float working_ground_width = percent * groundWidthEnd + inverse_percent * groundWidthStart;
			float working_carriageWidth = percent * carriageWidthEnd + inverse_percent * carriageWidthStart;
			float working_trigger_width = percent * triggerWidthEnd + inverse_percent * triggerWidthStart;
			float working_trigger_offset = percent * triggerOffsetEnd + inverse_percent * triggerOffsetStart;
			float working_trigger_top = percent * triggerTopEnd + inverse_percent * triggerTopStart;
			float working_trigger_bottom = percent * triggerBottomEnd + inverse_percent * triggerBottomStart;

			float working_barrier_height_bottom = percent * barrierHeightBottomEnd + inverse_percent * barrierHeightBottomStart;
			float working_barrier_height_top = percent * barrierHeightTopEnd + inverse_percent * barrierHeightTopStart;
			float working_barrier_offset = percent * barrieroffsetEnd + inverse_percent * barrierOffsetStart;
			float working_barrier_width_bottom = percent * barrierWidthBottomEnd + inverse_percent * barrierWidthBottomStart;
			float working_barrier_width_top = percent * barrierWidthTopEnd + inverse_percent * barrierWidthTopStart;
			float working_post_offset = percent * postOffsetEnd + inverse_percent * postOffsetStart;
			float working_post_height_bottom = percent * postHeightBottomEnd + inverse_percent * postHeightBottomStart;
			float working_post_height_top = percent * postHeightTopEnd + inverse_percent * postHeightTopStart;

			float working_middleSupportsOffset = percent * middleSupportYOffsetEnd + inverse_percent * middleSupportYOffsetStart;

			float working_tunnelRotation = percent * tunnelEndRotation + inverse_percent * tunnelStartRotation;
			float working_tunnelHeight = percent * tunnelHeightEnd + inverse_percent * tunnelHeightStart;
			float working_tunnelWidth = percent * tunnelWidthEnd + inverse_percent * tunnelWidthStart;
			float working_tunnelThickness = percent * tunnelThicknessEnd + inverse_percent * tunnelThicknessStart;
			float working_tunnelOffsetX = percent * tunnelOffsetEndX + inverse_percent * tunnelOffsetStartX;
			float working_tunnelOffsetY = percent * tunnelOffsetEndY + inverse_percent * tunnelOffsetStartY;

			float working_tunnelBeamRotation = percent * tunnelBeamsEndRotation + inverse_percent * tunnelBeamsStartRotation;
			float working_tunnelBeamHeight = percent * tunnelBeamHeightEnd + inverse_percent * tunnelBeamHeightStart;
			float working_tunnelBeamWidth = percent * tunnelBeamWidthEnd + inverse_percent * tunnelBeamWidthStart;
			float working_tunnelBeamThickness = percent * tunnelBeamThicknessEnd + inverse_percent * tunnelBeamThicknessStart;
			float working_tunnelBeamDepth = percent * tunnelBeamDepthEnd + inverse_percent * tunnelBeamDepthStart;
			float working_tunnelBeamOffsetX = percent * tunnelBeamOffsetEndX + inverse_percent * tunnelBeamOffsetStartX;
			float working_tunnelBeamOffsetY = percent * tunnelBeamOffsetEndY + inverse_percent * tunnelBeamOffsetStartY;

			float working_tunnelRingRotation = percent * tunnelRingEndRotation + inverse_percent * tunnelRingStartRotation;
			float working_tunnelRingHeight = percent * tunnelRingHeightEnd + inverse_percent * tunnelRingHeightStart;
			float working_tunnelRingWidth = percent * tunnelRingWidthEnd + inverse_percent * tunnelRingWidthStart;
			float working_tunnelRingThickness = percent * tunnelRingThicknessEnd + inverse_percent * tunnelRingThicknessStart;
			float working_tunnelRingOffsetX = percent * tunnelRingOffsetEndX + inverse_percent * tunnelRingOffsetStartX;
			float working_tunnelRingOffsetY = percent * tunnelRingOffsetEndY + inverse_percent * tunnelRingOffsetStartY;

			float working_sideObjects_Width = percent * sideObjectsWidthEnd + inverse_percent * sideObjectsWidthStart;


			float offset = 0;
			float offset_height = 0;

			// A TYPE_CENTER_0 row steps hLine + 1 centre widths; any outer band uses the full
			// centre count of its side. Example: a right lane point with carriage width 0.2 and
			// one centre row starts from 0.2 before the lane widths are added.
			int numScale = hLine + 1;
			if( inTYPE >= TYPE_CENTER_0 )
			{
				if( inTYPE > TYPE_CENTER_0 )
					numScale = left ? numSegs_CenterLeft : numSegs_CenterRight;
				for( int i= 0; i < numScale; i++ )
				{
					offset += side * working_carriageWidth;
				}
			}
			if( inTYPE == TYPE_GROUNDSEAM_1 )
			{
				offset = 0;
			}
			// Overrides the centre offset for the double-bottom rows. On the right, row h sits at
			// (1 + h) widths as normal. On the left it sits at (h - numSegs_CenterLeft) widths, so
			// with 2 rows, row 0 is the outer one at -2 widths and row 1 the inner one at -1.
			if( inTYPE == TYPE_SPLITMIDDLE_2 )
			{
				if( left ) {
					offset = (-numSegs_CenterLeft + hLine) * working_carriageWidth;
				}
				else
				{
					offset = (1 + hLine) * working_carriageWidth;
				}
			}

			// Lane rows step one lane width each: hLine + 1 widths for a lane row and the side's
			// full lane count for outer bands. Example: right lane row 1 with defaults lands at
			// 0.2 + 2 * 1.4 = 3.0.
			int numScale2 = hLine + 1;
			if( inTYPE >= TYPE_LANE_3 )
			{
				if( inTYPE > TYPE_LANE_3 )
					numScale2 = left ? numSegs_LaneLeft : numSegs_LaneRight;

				for( int i= 0; i < numScale2; i++ )
				{
					if( !left )
					{
						if( segmentWidthRightStart != -1 || segmentWidthRightEnd != -1 )
						{
							offset += side * working_width2;
							continue;
						}
					}
					offset += side * working_width;
				}
			}

			// Loop this out So below can have a bunch of loops ontop of it, e.g for N sidewalks
			int numSidewalkSegments = hLine+1;
			// for sidewalk
			float world_sidewalk_raised_fluctuator = 0;
			// Sidewalk shape. The fraction (hLine + 1) / count feeds a sine bump, plus 1 when
			// raised. Raised with 3 rows, rows 0 and 1 get sin(60°) + 1 ≈ 1.866 and row 2 keeps 0,
			// so the top sits 0.2 * 1.866 ≈ 0.37 up and the last row returns to road level. The
			// width loop below skips the first and last steps of a raised sidewalk. Row 0
			// therefore stands straight above the lane edge, row 1 is one width out, and row 2
			// drops straight down at that same distance.
			if( inTYPE >= TYPE_SIDEWALK_4 )
			{
				int numSidewalk = left ? numSegs_SidewalkLeft : numSegs_SidewalkRight;
				float sidewalk_percent_complete = 0; // Sub object?
				if( numSidewalk > 0 ) {
					sidewalk_percent_complete = (float)(hLine+1) / numSidewalk; // last one will always become zero anyway
				}
				if( left )
				{
					if( leftSidewalkRaised ) {
						if( hLine == 0 || hLine < numSegs_SidewalkLeft - 1 )
						{
							world_sidewalk_raised_fluctuator = Mathf.Sin(sidewalk_percent_complete * Mathf.PI/1) + 1;
						}
						// With exactly two raised rows, row 1 is lifted by a flat factor of 1
						// instead of being left at road level.
						if( hLine == 1 && numSegs_SidewalkLeft == 2 )
						{
							world_sidewalk_raised_fluctuator = 1;
						}
					} else {
						world_sidewalk_raised_fluctuator = Mathf.Sin(sidewalk_percent_complete * Mathf.PI/1);
					}
				}
				if( !left )
				{
					if( rightSidewalkRaised ) {
						if( hLine == 0 || hLine < numSegs_SidewalkRight - 1 )
						{
							world_sidewalk_raised_fluctuator = Mathf.Sin(sidewalk_percent_complete * Mathf.PI/1) + 1;
						}
						if( hLine == 1 && numSegs_SidewalkRight == 2 )
						{
							world_sidewalk_raised_fluctuator = 1;
						}
					} else {
						world_sidewalk_raised_fluctuator = Mathf.Sin(sidewalk_percent_complete * Mathf.PI/1);
					}
				}
				// Bands outside the sidewalk count all its rows, except types from
				// TYPE_TUNNEL_INNER_6 up, which count only the first. For a raised sidewalk that
				// first step adds no width, so tunnels, barriers, posts, triggers and lights
				// measure from the lane edge plus sidewalkOffset. For a lowered sidewalk it adds
				// one sidewalk width.
				if( inTYPE > TYPE_SIDEWALK_4 )
				{
					numSidewalkSegments = numSidewalk;
				}
				if( inTYPE >= TYPE_TUNNEL_INNER_6 )
				{
					numSidewalkSegments = 1;
				}
				for( int i= 0; i < numSidewalkSegments; i++ )
				{
					bool skipMiddle = true;
					if( left && leftSidewalkRaised || !left && rightSidewalkRaised )
					{
						if( i == 0 || i == numSidewalk-1 ) { skipMiddle = false; }
						// With two raised rows, the second step does take a width, so row 1 lies
						// one width out.
						if( i == 1 && numSidewalk == 2 ) { skipMiddle = true; }
					}
					if( skipMiddle )
					{
						offset += side * working_sidewalk_width;
					}
				}
				// The path of it inverts, so the -width needs to come before the middle offsetting
				offset += side * working_sidewalk_offset;
			}

			int numGroundSegments = hLine+1;
			// Only TYPE_GROUND_5 itself passes this test, so no other band adds ground widths.
			if( inTYPE >= TYPE_GROUND_5 && inTYPE < TYPE_TUNNEL_INNER_6 )
			{
				if( inTYPE > TYPE_GROUND_5 )
					numGroundSegments = left ? numSegs_GroundLeft : numSegs_GroundRight;
				for( int i= 0; i < numGroundSegments; i++ )
				{
					offset += side * working_ground_width;
				}
				offset += side * working_ground_offset;
			}

			float heightStart = sidewalkHeightStart;
			float heightEnd = sidewalkHeightEnd;
			// At the first or last spine point a cap zeroes the sidewalk height, leaving the
			// cross-section there at road level for the cap quad.
			if( addCaps && percent == 0 ) { heightStart = 0; }// radial cap - is going up edges of road
			if( addEndCaps && inverse_percent == 0 ) { heightEnd = 0; }// radial cap - is going up edges of road

			if( inTYPE == TYPE_SIDEWALK_4 && world_sidewalk_raised_fluctuator != 0 ) {
				offset_height = (percent * heightEnd + inverse_percent * heightStart) * world_sidewalk_raised_fluctuator;
			}


			// First half of the ground height: only ends whose relative flag is true contribute
			// here, along the road's up axis.
			if( inTYPE == TYPE_GROUND_5 || inTYPE == TYPE_SPLITMIDDLE_2 || inTYPE == TYPE_GROUNDSEAM_1 )
			{
				float pct = percent;
				float iPct = inverse_percent;
				if( !groundRelativeStart ) iPct = 0;
				if( !groundRelativeEnd ) pct = 0;
				offset_height = 0;
				offset_height = (pct * groundHeightEnd + iPct * groundHeightStart);
			}

			// Tunnel points lie on an ellipse around the spine. hLine out of numTunnelSegments
			// sets the angle, and the stacked lateral offset is the base radius, scaled by tunnel
			// width and height. Example with 4 segments, no flat top and no rotation: row 0, at
			// angle 0, sits offset * width to the side. Row 1, at -90 degrees, sits offset *
			// height downward. Both are then shifted by tunnelOffsetY.
			if( inTYPE == TYPE_TUNNEL_INNER_6 || inTYPE == TYPE_TUNNEL_OUTER_7 )
			{
				float workPct = (float)hLine / numTunnelSegments;
				float angle = workPct * Mathf.PI * 2;
				if( tunnelHasFlatTop ) angle += (1f/numTunnelSegments) * Mathf.PI*2*0.5f;
				angle += working_tunnelRotation * Mathf.Deg2Rad;
				angle *= -1;
				float workCos = Mathf.Cos(angle); float workSin = Mathf.Sin(angle);
				float xoff = workCos * offset * working_tunnelWidth;
				float yoff = workSin * offset * working_tunnelHeight;

				if( inTYPE == TYPE_TUNNEL_OUTER_7 )
				{
					float thicknessPercent = working_tunnelThickness + 1;
					xoff *= thicknessPercent;
					yoff *= thicknessPercent;
				}

				xoff = xoff + working_tunnelOffsetX;
				yoff = yoff + working_tunnelOffsetY;

				offset = xoff;
				offset_height = yoff;
			}
			if( inTYPE == TYPE_TUNNELRING_INNER_8 || inTYPE == TYPE_TUNNELRING_OUTER_9 )
			{
				float workPct = (float)hLine / tunnelRingSegments;
				float angle = workPct * Mathf.PI * 2;
				if( tunnelRingFlatTop ) angle += (1f/tunnelRingSegments) * Mathf.PI*2*0.5f;
				angle += working_tunnelRingRotation  * Mathf.Deg2Rad;
				angle *= -1;

				float workCos = Mathf.Cos(angle); float workSin = Mathf.Sin(angle);
				float xoff = workCos *offset * working_tunnelRingWidth;
				float yoff = workSin *offset * working_tunnelRingHeight;
				if( inTYPE == TYPE_TUNNELRING_OUTER_9 )
				{
					float thicknessPercent = working_tunnelRingThickness + 1;
					xoff *= thicknessPercent;
					yoff *= thicknessPercent;
				}
				xoff = xoff + working_tunnelRingOffsetX;
				yoff = yoff + working_tunnelRingOffsetY;

				offset = xoff;
				offset_height = yoff;
			}


			// Beams reuse the tunnel angle scheme but build four corners per point. Corners 0 and
			// 1 lie on the ellipse at the angle minus and plus half the beam thickness. Corners 2
			// and 3 are those two, moved by the vector from their midpoint to the point at radius
			// offset + depth on the unscaled circle. The static tunnelBeamCorner chooses which
			// corner this call returns.
			if( inTYPE == TYPE_TUNNEL_MID_10 )
			{
				float workPct = (float)hLine / tunnelBeamSegments;
				float angle = workPct * Mathf.PI * 2;
				if( !tunnelBeamFlatTop && inTYPE == TYPE_TUNNEL_MID_10 ) angle += (1f/tunnelBeamSegments) * Mathf.PI*2*0.5f;
				angle += working_tunnelBeamRotation  * Mathf.Deg2Rad;
				angle *= -1;

				float beamLeftCos = Mathf.Cos(angle - working_tunnelBeamThickness*0.5f); float beamLeftSin = Mathf.Sin(angle - working_tunnelBeamThickness*0.5f);
				float xoff = beamLeftCos * offset * working_tunnelBeamWidth;
				float yoff = beamLeftSin * offset * working_tunnelBeamHeight;

				float beamRightCos = Mathf.Cos(angle + working_tunnelBeamThickness*0.5f); float beamRightSin = Mathf.Sin(angle + working_tunnelBeamThickness*0.5f);
				float xoff2 = beamRightCos *offset * working_tunnelBeamWidth;
				float yoff2 = beamRightSin *offset * working_tunnelBeamHeight;
					
				float workThickCos = Mathf.Cos(angle); float workThickSin = Mathf.Sin(angle);
				float xoff3 = workThickCos *(offset + working_tunnelBeamDepth);
				float yoff3 = workThickSin *(offset + working_tunnelBeamDepth);


				if( tunnelBeamCorner == 0 ) { offset = xoff; offset_height = yoff; }
				else if( tunnelBeamCorner == 1 ) { offset = xoff2; offset_height = yoff2; }

				if( tunnelBeamCorner == 2 || tunnelBeamCorner == 3 ) // flatten the beams
				{
					Vector2 beamHalf1 = new Vector2(xoff, yoff);
					Vector2 beamHalf2 = new Vector2(xoff2, yoff2);

					Vector2 beamMiddle = (beamHalf1 + beamHalf2) * 0.5f;
					Vector2 beamThreeFourths = new Vector2(xoff3, yoff3);
					Vector2 beamThreeFourthsFromCenter = beamThreeFourths - beamMiddle;
					// use these to make it flat
					if( flattenTunnelBeamStarts && iSegment == 0 || flattenTunnelBeamEnds && iSegment == depth )
					{
						beamThreeFourthsFromCenter = Vector2.zero;
					}
					Vector2 beamHalf1_FlatTop = beamHalf1 + beamThreeFourthsFromCenter;
					Vector2 beamHalf2_FlatTop = beamHalf2 + beamThreeFourthsFromCenter;

					if( tunnelBeamCorner == 2 ) { offset = beamHalf1_FlatTop.x; offset_height = beamHalf1_FlatTop.y; }
					if( tunnelBeamCorner == 3 ) { offset = beamHalf2_FlatTop.x; offset_height = beamHalf2_FlatTop.y; }
				}


				offset = offset + working_tunnelBeamOffsetX;
				offset_height = offset_height + working_tunnelBeamOffsetY;
			}
			// Trigger rows: row h steps h trigger widths out past the trigger offset, so row 0 is
			// the inner edge and row 1 the outer; the height is set absolutely.
			int texMod = hLine;
			if( inTYPE == TYPE_TRIGGER_BOTTOM_11 )
			{
				for( int i= 0; i < texMod; i++ ) {
					offset += side * working_trigger_width;
				}
				offset += side * working_trigger_offset;
				offset_height = working_trigger_bottom;
			}
			if( inTYPE == TYPE_TRIGGER_TOP_12 )
			{
				for( int i= 0; i < texMod; i++ ) {
					offset += side * working_trigger_width;
				}
				offset += side * working_trigger_offset;
				offset_height = working_trigger_top;
			}
			int texMod2 = hLine;
			// Barrier bottoms, post bottoms and lights share this placement: barrier widths per
			// row past the barrier offset, at the barrier bottom height. The base offset already
			// holds the centre, the lanes and the first sidewalk row, so the barrier offset counts
			// from there.
			if( inTYPE == TYPE_BARRIER_BOTTOMS_14 || inTYPE == TYPE_POST_BOTTOM_16 || inTYPE == TYPE_LIGHTS_SIDE_24 )
			{
				for( int i= 0; i < texMod2; i++ ) {
					offset += side * working_barrier_width_bottom;
				}
				offset += side * working_barrier_offset;
				offset_height = working_barrier_height_bottom;
			}
			if( inTYPE == TYPE_BARRIER_TOPS_15 || inTYPE == TYPE_POST_TOP_18 )
			{
				for( int i= 0; i < texMod2; i++ ) {
					offset += side * working_barrier_width_top;
				}
				offset += side * working_barrier_offset;
				offset_height = working_barrier_height_top;
			}
			// Supports sit on the spine line at the ground height plus the blended support offset;
			// a non-vertical bottom is then lowered by middleSupportHeight along the road's up
			// axis.
			if(  inTYPE == TYPE_SUPPORTS_BOTTOM_20 || inTYPE == TYPE_SUPPORTS_TOP_22 )
			{
				offset = 0;
				offset_height = working_ground_height + working_middleSupportsOffset;

				if( inTYPE == TYPE_SUPPORTS_BOTTOM_20 && !middleSupportsVertical )
				{
					offset_height -= middleSupportHeight;
				}
			}
			// Posts add postOffset outward on top of the barrier placement; the post bottom height
			// replaces the barrier height, while the post top height adds to it.
			if( inTYPE == TYPE_POST_BOTTOM_16 )
			{
				offset += side * working_post_offset;
				offset_height = working_post_height_bottom;
			}
			if( inTYPE == TYPE_POST_TOP_18 )
			{
				offset += side * working_post_offset;
				offset_height += working_post_height_top;
			}
			// Lights go one side-object width further out than the barrier bottom, at zero height.
			if( inTYPE == TYPE_LIGHTS_SIDE_24 )
			{
				offset += side * working_sideObjects_Width;
				offset_height = 0;
			}

			// Based on Segment Draw how your velocity/up/etc should be!!
			Quaternion rot = Quaternion.identity;
			Vector3 pos = Vector3.zero;
			Vector3 baked_pos = Vector3.zero;
			Vector3 forward = Right(rot);
			// Interior points without loop_smoothing keep transform.up as both the look-up vector
			// and the height direction.
			Vector3 up = transform.up;

			// Frame for this cross-section. The first and last spine points take startRotation and
			// endRotation with their exact positions. Interior points look along the next spine
			// segment with bank applied, or, with loop_smoothing, use a blend of the two end
			// rotations by row fraction. The lateral axis comes from Right(rot) and is held in the
			// variable named forward.
			if( iSegment == 0 )
			{
				pos = startPos;
				rot = startRotation;
				baked_pos = pos;
				forward = Right(rot);
				up = Up(rot);
			}
			else if( iSegment == spineSegs.Count-1 )
			{
				pos = endPos;
				baked_pos = pos;
				rot = endRotation;
				forward = Right(rot);
				up = Up(rot);
			}
			else
			{
				pos = spineSegs[iSegment];
				baked_pos = pos;
				rot = Quaternion.Lerp(startRotation, endRotation, inverse_percent);
				Vector3 futSegment = spineSegs[iSegment + 1] - spineSegs[iSegment];
				futSegment.Normalize();
				rot = Quaternion.LookRotation(futSegment, up);
				// Bank is applied as Euler angles built from the segment direction scaled by the
				// blended bank; loop_smoothing replaces this frame when set.
				rot = rot * Quaternion.Euler(futSegment.normalized * working_Bank);
				forward = Right(rot);

				if( loop_smoothing )
				{
					Quaternion loopQuat = Quaternion.Lerp(startRotation, endRotation, percent);
					Vector3 loopUp = Up(loopQuat);
					Vector3 loopRight =	Right(loopQuat);
					up = loopUp;
					forward = loopRight;
					rot = loopQuat;
				}

			}
			Vector3 loopRight2 = forward;
			// Height is applied first along up, then the lateral offset along the lateral axis.
			// working keeps the point before the lateral move, which the lights use to aim.
			Vector3 working = baked_pos + (up * offset_height);
			baked_pos = working + (loopRight2 * offset);


			// Second half of the ground height: ends whose relative flag is false add their weight
			// here as a plain local Y shift. Example: groundHeightEnd 2 with groundRelativeEnd
			// false lifts the last cross-section's ground points by 2 on Y, whatever the road's
			// bank.
			if( inTYPE == TYPE_GROUND_5 )
			{
				float pct = percent;
				float iPct = inverse_percent;
				if( groundRelativeStart == true ) iPct = 0;
				if( groundRelativeEnd == true ) pct = 0;
				offset_height = 0;
				offset_height = (pct * groundHeightEnd + iPct * groundHeightStart);
				baked_pos += new Vector3(0, offset_height, 0);
			}

			// Lights are moved, not appended. With relative aiming, each light points along the
			// lateral axis toward the road, right lights along its negative and left lights along
			// it, and its pitch is then cleared. Otherwise each light looks from itself toward its
			// unshifted point above the spine line. currentLight must stay below myLights.Count,
			// which the counting pass in updateSides ensures.
			if( inTYPE == TYPE_LIGHTS_SIDE_24 )
			{
				myLights[currentLight].transform.localPosition = baked_pos;
					if( sideObjectsRelativeAngle )
					{
						if( !left ) { myLights[currentLight].transform.forward = transform.TransformDirection(loopRight2) * -1; }
						if( left ) { myLights[currentLight].transform.forward = transform.TransformDirection(loopRight2) * 1; }
						myLights[currentLight].transform.localEulerAngles = new Vector3(0, myLights[currentLight].transform.localEulerAngles.y, myLights[currentLight].transform.localEulerAngles.z);

					}
					else
					{
						Quaternion workQuat = Quaternion.LookRotation(working - baked_pos, tempTransform.up);
						myLights[currentLight].transform.rotation = workQuat;
					}
			}
			else if( inTYPE == TYPE_SUPPORTS_BOTTOM_20 || inTYPE == TYPE_SUPPORTS_TOP_22 )
			{
				// Box corners around the point on tempTransform's right and forward axes, in the
				// order (-w,-d), (-w,+d), (+w,+d), (+w,-d) that updateMesh's box faces expect.
				float halfSuppWidth = middleSupportWidth * 0.5f;
				float halfSuppDepth = middleSupportWidth * 0.5f;
				if( middleSupportDepth != -1 ) { halfSuppDepth = middleSupportDepth; }

				Vector3 bake1 = baked_pos;
				Vector3 bake2 = baked_pos;
				Vector3 bake3 = baked_pos;
				Vector3 bake4 = baked_pos;


				// Vertical supports keep the corners' horizontal spread and drop all four corners
				// to the Y of the point lowered by middleSupportHeight, so the strut stands
				// straight down.
				if( inTYPE == TYPE_SUPPORTS_BOTTOM_20 && middleSupportsVertical ) {
					baked_pos += (-1 * Vector3.up * middleSupportHeight);
					float bottomHeight = baked_pos.y;
					bake1 += tempTransform.right * -halfSuppWidth + tempTransform.forward * -halfSuppDepth;
					bake2 += tempTransform.right * -halfSuppWidth + tempTransform.forward * halfSuppDepth;
					bake3 += tempTransform.right * halfSuppWidth + tempTransform.forward * halfSuppDepth;
					bake4 += tempTransform.right * halfSuppWidth + tempTransform.forward * -halfSuppDepth;

					bake1.y = bottomHeight;
					bake2.y = bottomHeight;
					bake3.y = bottomHeight;
					bake4.y = bottomHeight;
				} else {
					bake1 += tempTransform.right * -halfSuppWidth + tempTransform.forward * -halfSuppDepth;
					bake2 += tempTransform.right * -halfSuppWidth + tempTransform.forward * halfSuppDepth;
					bake3 += tempTransform.right * halfSuppWidth + tempTransform.forward * halfSuppDepth;
					bake4 += tempTransform.right * halfSuppWidth + tempTransform.forward * -halfSuppDepth;
				}

				whichList.Add(bake1);
				whichList.Add(bake2);
				whichList.Add(bake3);
				whichList.Add(bake4);

			}
			else if( inTYPE == TYPE_POST_BOTTOM_16 || inTYPE == TYPE_POST_TOP_18 )
			{
				// Posts use a square of side postWidth, with corners in the same order as the
				// supports.
				float postWidthHalf = postWidth * 0.5f;
				Vector3 workpos = baked_pos + tempTransform.right * -postWidthHalf + tempTransform.forward * -postWidthHalf;
				Vector3 workpos2 = baked_pos + tempTransform.right * -postWidthHalf + tempTransform.forward * postWidthHalf;
				Vector3 workpos3 = baked_pos + tempTransform.right * postWidthHalf + tempTransform.forward * postWidthHalf;
				Vector3 workpos4 = baked_pos + tempTransform.right * postWidthHalf + tempTransform.forward * -postWidthHalf;

				whichList.Add(workpos);
				whichList.Add(workpos2);
				whichList.Add(workpos3);
				whichList.Add(workpos4);
			}
			else
			{
				whichList.Add(baked_pos);
			}
			
		}
		/// <summary>
		/// Rebuilds every side list from spineSegs, so updateBezier must run first. Each band fills
		/// one list per row with one point per spine index, the [row][spine] layout that
		/// generateStrips and updateMesh index. This method also counts boxes into numCubes and
		/// creates, replaces and places the light children.
		/// </summary>
		public void updateSides()
		{
			if( ANY_DISABLE ) return;
			groundSeamSegs = new List<List<Vector3>>();
			underLeftCarriageSegs = new List<List<Vector3>>();
			underRightCarriageSegs = new List<List<Vector3>>();
			leftCarriageSegs = new List<List<Vector3>>();
			rightCarriageSegs = new List<List<Vector3>>();
			leftSegs = new List<List<Vector3>>();
			rightSegs = new List<List<Vector3>>();
			leftSidewalkSegs = new List<List<Vector3>>();
			rightSidewalkSegs = new List<List<Vector3>>();
			leftGroundSegs = new List<List<Vector3>>();
			rightGroundSegs = new List<List<Vector3>>();
			leftTriggerTops = new List<List<Vector3>>();
			leftTriggerBottoms = new List<List<Vector3>>();
			rightTriggerTops = new List<List<Vector3>>();
			rightTriggerBottoms = new List<List<Vector3>>();
			leftBarrierBottoms = new List<List<Vector3>>();
			leftBarrierTops = new List<List<Vector3>>();
			rightBarrierBottoms = new List<List<Vector3>>();
			rightBarrierTops = new List<List<Vector3>>();
			leftRightPostBottomsTops = new List<Vector3>();
			tunnelStrips = new List<List<Vector3>>();
			tunnelStripsOuter = new List<List<Vector3>>();
			tunnelRings = new List<List<Vector3>>();
			tunnelRingsOuter = new List<List<Vector3>>();
			beamStripsBL = new List<List<Vector3>>();
			beamStripsBR = new List<List<Vector3>>();
			beamStripsTL = new List<List<Vector3>>();
			beamStripsTR = new List<List<Vector3>>();
			// The seam row uses TYPE_GROUNDSEAM_1, which puts it on the spine line at the relative
			// ground height.
			if( skinDouble_Bottom )
			{
				groundSeamSegs.Add (new List<Vector3>());
				for( int i = 0; i < spineSegs.Count; i++ )
				{
					doSideStrip(0,i,true,groundSeamSegs[0], TYPE_GROUNDSEAM_1);
				}
			}
			// Carriage rows pass TYPE_CENTER_0 with their own row index, so row i sits i + 1
			// carriage widths out.
			for( int i = 0; i < numSegs_CenterLeft; i++ )
			{
				leftCarriageSegs.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,true,leftCarriageSegs[i], TYPE_CENTER_0, true);
				}
			}
			for( int i = 0; i < numSegs_CenterRight; i++ )
			{
				rightCarriageSegs.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,false,rightCarriageSegs[i], TYPE_CENTER_0, true);
				}
			}
			if( skinDouble_Bottom )
			{
				for( int i = 0; i < numSegs_CenterLeft; i++ )
				{
					underLeftCarriageSegs.Add (new List<Vector3>());
					for( int c = 0; c < spineSegs.Count; c++ )
					{
						doSideStrip(i,c,true,underLeftCarriageSegs[i],TYPE_SPLITMIDDLE_2);
					}
				}
				for( int i = 0; i < numSegs_CenterRight; i++ )
				{
					underRightCarriageSegs.Add (new List<Vector3>());
					for( int c = 0; c < spineSegs.Count; c++ )
					{
						doSideStrip(i,c,false,underRightCarriageSegs[i],TYPE_SPLITMIDDLE_2);
					}
				}
			}
			for( int i = 0; i < numSegs_LaneLeft; i++ )
			{
				leftSegs.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,true,leftSegs[i],TYPE_LANE_3, false, true);
				}
			}
			for( int i = 0; i < numSegs_LaneRight; i++ )
			{
				rightSegs.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,false,rightSegs[i], TYPE_LANE_3, false, true);
				}
			}
			for( int i = 0; i < numSegs_SidewalkLeft; i++ )
			{
				leftSidewalkSegs.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,true,leftSidewalkSegs[i],TYPE_SIDEWALK_4, false, false, true);
				}
			}
			for( int i = 0; i < numSegs_SidewalkRight; i++ )
			{
				rightSidewalkSegs.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,false,rightSidewalkSegs[i],TYPE_SIDEWALK_4, false, false, true);
				}
			}
			for( int i = 0; i < numSegs_GroundLeft; i++ )
			{
				leftGroundSegs.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,true,leftGroundSegs[i],TYPE_GROUND_5, false, false, false, true);
				}
				if( groundDirectToEnd ) {
					for( int i2 = 0; i2 < spineSegs.Count-1; i2++ )
					{
						Vector3 setTo = leftGroundSegs[i][i2];
						setTo.y = leftGroundSegs[i][spineSegs.Count-1].y;
						leftGroundSegs[i][i2] = setTo;
					}
				}
			}
			for( int i = 0; i < numSegs_GroundRight; i++ )
			{
				rightGroundSegs.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,false,rightGroundSegs[i],TYPE_GROUND_5, false, false, false, true);
				}
				if( groundDirectToEnd ) {
					for( int i2 = 0; i2 < spineSegs.Count-1; i2++ )
					{
						Vector3 setTo = rightGroundSegs[i][i2];
						setTo.y = rightGroundSegs[i][spineSegs.Count-1].y;
						rightGroundSegs[i][i2] = setTo;
					}
				}
			}

			// Two rows per side and part are built whatever barrierLeft and barrierRight say: row
			// 0 is the inner face and row 1 lies one barrier width further out.
			for( int i = 0; i < 2; i++ )
			{
				rightBarrierBottoms.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,false,rightBarrierBottoms[i],TYPE_BARRIER_BOTTOMS_14);
				}
			}
			for( int i = 0; i < 2; i++ )
			{
				rightBarrierTops.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,false,rightBarrierTops[i],TYPE_BARRIER_TOPS_15);
				}
			}
			for( int i = 0; i < 2; i++ )
			{
				leftBarrierBottoms.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,true,leftBarrierBottoms[i],TYPE_BARRIER_BOTTOMS_14);
				}
			}
			for( int i = 0; i < 2; i++ )
			{
				leftBarrierTops.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,true,leftBarrierTops[i],TYPE_BARRIER_TOPS_15);
				}
			}

			// Tunnel strips use left = false, so all their points take the right-side band counts
			// and a positive lateral sign.
			if( hasTunnel )
			{
				for( int i = 0; i < numTunnelSegments; i++ )
				{
					tunnelStrips.Add(new List<Vector3>());
					tunnelStripsOuter.Add(new List<Vector3>());
					for( int c = 0; c < spineSegs.Count; c++ )
					{
						doSideStrip(i,c,false,tunnelStrips[i], TYPE_TUNNEL_INNER_6);
						doSideStrip(i,c,false,tunnelStripsOuter[i], TYPE_TUNNEL_OUTER_7);
					}
				}
				// Moves each strip's first point away from its second by the Start Z offset beyond
				// their current distance, and its last point away from the point before it by the
				// End Z offset. Example: points 2.5 apart with an offset of 0.5 end up 3 apart.
				for( int i = 0; i < numTunnelSegments; i++ )
				{
					float dist = 0;
					Vector3 stripDir = tunnelStrips[i][0] - tunnelStrips[i][1];
					dist = stripDir.magnitude;
					stripDir = stripDir.normalized * (dist + tunnelOffsetStartZInner);
					tunnelStrips[i][0] = tunnelStrips[i][1] + stripDir;

					Vector3 stripDirOuter = tunnelStripsOuter[i][0] - tunnelStripsOuter[i][1];
					dist = stripDirOuter.magnitude;
					stripDirOuter = stripDirOuter.normalized * (dist + tunnelOffsetStartZOuter);
					tunnelStripsOuter[i][0] = tunnelStripsOuter[i][1] + stripDirOuter;

					int secondToEnd = tunnelStrips[i].Count-1;
					int thirdToEnd = secondToEnd-1;
					Vector3 stripDir2 = tunnelStrips[i][secondToEnd] - tunnelStrips[i][thirdToEnd];
					dist = stripDir2.magnitude;
					stripDir2 = stripDir2.normalized * (dist + tunnelOffsetEndZInner);
					tunnelStrips[i][secondToEnd] = tunnelStrips[i][thirdToEnd] + stripDir2;

					Vector3 stripDirOuter2 = tunnelStripsOuter[i][secondToEnd] - tunnelStripsOuter[i][thirdToEnd];
					dist = stripDirOuter2.magnitude;
					stripDirOuter2 = stripDirOuter2.normalized * (dist + tunnelOffsetEndZOuter);
					tunnelStripsOuter[i][secondToEnd] = tunnelStripsOuter[i][thirdToEnd] + stripDirOuter2;
				}
			}

			// Have a COMPLETE loop of tunnel rings from the 0th to 1st!
			if( hasTunnelRings )
			{
				for( int i = 0; i < tunnelRingSegments; i++ ) // just like any other 
				{
					tunnelRings.Add(new List<Vector3>());
					tunnelRingsOuter.Add(new List<Vector3>());
					for( int c = 0; c < spineSegs.Count; c++ )
					{
						doSideStrip(i,c,false,tunnelRings[i], TYPE_TUNNELRING_INNER_8);
						doSideStrip(i,c,false,tunnelRingsOuter[i], TYPE_TUNNELRING_OUTER_9);
					}
				}
			}
			if( hasTunnelBeams )
			{
				for( int i = 0; i < tunnelBeamSegments; i++ )
				{
					beamStripsBL.Add(new List<Vector3>());
					beamStripsBR.Add(new List<Vector3>());
					beamStripsTL.Add(new List<Vector3>());
					beamStripsTR.Add(new List<Vector3>());
					for( int c = 0; c < spineSegs.Count; c++ )
					{
						// tunnelBeamCorner is static and read inside doSideStrip, so it must be
						// set immediately before each call.
						tunnelBeamCorner = 0;
						doSideStrip(i,c,false,beamStripsBL[i], TYPE_TUNNEL_MID_10);
						tunnelBeamCorner = 1;
						doSideStrip(i,c,false,beamStripsBR[i], TYPE_TUNNEL_MID_10);
						tunnelBeamCorner = 2;
						doSideStrip(i,c,false,beamStripsTL[i], TYPE_TUNNEL_MID_10);
						tunnelBeamCorner = 3;
						doSideStrip(i,c,false,beamStripsTR[i], TYPE_TUNNEL_MID_10);
					}
				}
			}
			// Internal posts
			numCubes = 0;
			// Boxes are appended in spine order, and for each index in the fixed order left post,
			// right post, support. Every box is therefore eight consecutive points: bottom four,
			// then top four.
			for( int i = 0; i < spineSegs.Count; i++ )
			{
				if( leftBarrierPosts ) {
					doSideStrip(0,i,true,leftRightPostBottomsTops, TYPE_POST_BOTTOM_16);
					doSideStrip(0,i,true,leftRightPostBottomsTops, TYPE_POST_TOP_18);
					numCubes++;
				}
				if( rightBarrierPosts ) {
					doSideStrip(0,i,false,leftRightPostBottomsTops, TYPE_POST_BOTTOM_16);
					doSideStrip(0,i,false,leftRightPostBottomsTops, TYPE_POST_TOP_18);
					numCubes++;
				}
				if( hasMiddleSupports )
				{
					if( middleSupportSpacing < 1 ) middleSupportSpacing = 1;
					if( middleSupportOffset >= middleSupportSpacing ) middleSupportOffset = middleSupportSpacing - 1;
					if( i % middleSupportSpacing == middleSupportOffset ) {
						doSideStrip(0,i,false,leftRightPostBottomsTops, TYPE_SUPPORTS_BOTTOM_20);
						doSideStrip(0,i,false,leftRightPostBottomsTops, TYPE_SUPPORTS_TOP_22);
						numCubes++;
					}
				}
			}

			// Side objects
			bool needsUpdating = false;
			currentLight = 0;
			List<Vector3> saveVectors = new List<Vector3>();
			// A light removed from outside the component forces a full rebuild of all lights.
			for( int i = 0; i < myLights.Count; i++ )
			{
				if( myLights[i] == null ) { needsUpdating = true; }
			}


			currentLight = 0;
			currentNumLights = 0;
			// Counting pass. It uses the same spacing test as the placement pass below, so the
			// number of lights created equals the number placed.
			for( int i = 0; i < spineSegs.Count; i++ )
			{
				if( sideObjectsLeft || sideObjectsRight )
				{
					if( sideObjectsSpacing < 1 ) sideObjectsSpacing = 1;
					if( sideObjectsOffset >= sideObjectsSpacing ) sideObjectsOffset = sideObjectsSpacing - 1;
					if( i % sideObjectsSpacing == sideObjectsOffset ) {
						if( sideObjectsLeft ) currentNumLights++;
						if( sideObjectsRight ) currentNumLights++;
					}
				}
			}
			// Lights are destroyed and recreated only when the count changed or one was missing;
			// otherwise the existing children are just moved.
			if( lastNumLights != currentNumLights || needsUpdating )
			{
				foreach( GameObject go in myLights )
				{
					if( go != null )
					{
						DestroyImmediate(go);
					}
				}
				myLights = new List<GameObject>();
				for( int i = 0; i < currentNumLights; i++ ) {
					GameObject newLight;
					if( prototypeLight != null )
					{
						newLight = Instantiate(prototypeLight);
						newLight.name = "roadLight_"+prototypeLight.name;
					}
					else
					{
						newLight = new GameObject();
						newLight.name = "roadLight_blank";
					}
					// An inactive prototype would give inactive copies, so each copy is switched
					// on.
					if( !newLight.activeSelf ) {
						newLight.SetActive(true);
					}
					newLight.transform.parent = transform;

					myLights.Add(newLight);
				}
			}
			// Placement pass: currentLight advances left then right at each qualifying index,
			// matching the count, so doSideStrip never indexes past myLights.
			for( int i = 0; i < spineSegs.Count; i++ )
			{
				if( sideObjectsLeft || sideObjectsRight )
				{
					if( sideObjectsSpacing < 1 ) sideObjectsSpacing = 1;
					if( sideObjectsOffset >= sideObjectsSpacing ) sideObjectsOffset = sideObjectsSpacing - 1;
					if( i % sideObjectsSpacing == sideObjectsOffset ) {
						if( sideObjectsLeft ) { doSideStrip(0,i,true,saveVectors,TYPE_LIGHTS_SIDE_24); }
						if( sideObjectsLeft ) currentLight++;
						if( sideObjectsRight ) { doSideStrip(0,i,false,saveVectors,TYPE_LIGHTS_SIDE_24); }
						if( sideObjectsRight ) currentLight++;
					}
				}
			}
			lastNumLights = currentNumLights;

			// Side bariers
			for( int i = 0; i < 2; i++ )
			{
				// Trigger rows are built for both sides on every call; updateMesh reads them only
				// for enabled side colliders.
				rightTriggerBottoms.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,false,rightTriggerBottoms[i],TYPE_TRIGGER_BOTTOM_11);
				}
			}
			for( int i = 0; i < 2; i++ )
			{
				rightTriggerTops.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,false,rightTriggerTops[i],TYPE_TRIGGER_TOP_12);
				}
			}
			for( int i = 0; i < 2; i++ )
			{
				leftTriggerBottoms.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,true,leftTriggerBottoms[i],TYPE_TRIGGER_BOTTOM_11);
				}
			}
			for( int i = 0; i < 2; i++ )
			{
				leftTriggerTops.Add (new List<Vector3>());
				for( int c = 0; c < spineSegs.Count; c++ )
				{
					doSideStrip(i,c,true,leftTriggerTops[i],TYPE_TRIGGER_TOP_12);
				}
			}
		}

		/// <summary>
		/// Joins the side lists into one cross-section per spine point. It adds the left ground,
		/// sidewalk, lane and centre rows from outer to inner, then the spine point, then the right
		/// rows from inner to outer. When skinDouble_Bottom is set, the seam and under-carriage
		/// rows wrap around both ends. With the default counts each strip has 1 + 3 + 1 + 1 + 1 + 1
		/// + 1 + 3 + 1 = 13 columns.
		/// </summary>
		public void generateStrips()
		{
			if( ANY_DISABLE ) return;
			strips = new List<List<Vector3>>();
			trigStrips = new List<List<Vector3>>();
			for( int i = 0; i < spineSegs.Count; i++ )
			{
				strips.Add(new List<Vector3>());
				if( skinDouble_Bottom )
				{
					strips[i].Add(groundSeamSegs[0][i]);
					for( int s = numSegs_CenterLeft-1; s >=0; s-- )
					{
						strips[i].Add(underLeftCarriageSegs[s][i]);
					}
				}
				for( int s = numSegs_GroundLeft-1; s >=0; s-- )
				{
					strips[i].Add(leftGroundSegs[s][i]);
				}
				for( int s = numSegs_SidewalkLeft-1; s >=0; s-- )
				{
					strips[i].Add(leftSidewalkSegs[s][i]);
				}
				for( int s = numSegs_LaneLeft-1; s >=0; s-- )
				{
					strips[i].Add(leftSegs[s][i]);
				}
				for( int s = numSegs_CenterLeft-1; s >=0; s-- )
				{
					strips[i].Add(leftCarriageSegs[s][i]);
				}
				strips[i].Add(spineSegs[i]);
				for( int s = 0; s < numSegs_CenterRight; s++ )
				{
					strips[i].Add(rightCarriageSegs[s][i]);
				}
				for( int s = 0; s < numSegs_LaneRight; s++ )
				{
					strips[i].Add(rightSegs[s][i]);
				}
				for( int s = 0; s < numSegs_SidewalkRight; s++ )
				{
					strips[i].Add(rightSidewalkSegs[s][i]);
				}
				for( int s = 0; s < numSegs_GroundRight; s++ )
				{
					strips[i].Add(rightGroundSegs[s][i]);
				}
				if( skinDouble_Bottom )
				{
					for( int s = numSegs_CenterRight-1; s >=0; s-- )
					{
						strips[i].Add(underRightCarriageSegs[s][i]);
					}
					strips[i].Add(groundSeamSegs[0][i]);
				}
				bool isStart = (i == 0);
				bool isEnd = (i == spineSegs.Count-1);
				// The middle index is (Count - 1) / 2 in integer math. With 9 spine points,
				// cross-sections 0, 4 and 8 stay put and the other six are lifted.
				bool isMiddle = (i == (spineSegs.Count-1)/2);

				if( !isStart && !isMiddle && !isEnd )
				{
					for( int i2 = 0; i2 < strips[i].Count; i2++ )
					{
						strips[i][i2] = strips[i][i2] + Vector3.up*zigzagMiddleSegs;
					}
				}
			}
		}
		/// <summary>
		/// Flags the mesh for lightmapping only when one has been built; Equals(null) also catches
		/// a destroyed Unity object.
		/// </summary>
		public void updateLightmap()
		{
			if( ANY_DISABLE ) return;
			if( lastMesh != null && !lastMesh.Equals(null) )
				awaitingLightmap = true;
		}
		/// <summary>
		/// Builds the road mesh in three steps. It sums the vertex and index counts of every
		/// enabled feature, allocates the arrays once, then writes each feature's quads in a fixed
		/// order while c counts vertices, z UVs and triC triangle indices. Each quad calls
		/// RoadUVs.setTri and setUV, then writes four vertices at c to c + 3, so the three counters
		/// must stay in step. It then recalculates normals, assigns the mesh to the collider and
		/// filter, and builds or removes the side trigger object.
		/// </summary>
		public void updateMesh(bool doUVs = false)
		{
			if( ANY_DISABLE ) return;
			// Issue... gets recreated the exact same... so the path is identical!
			// So we need to make the names random so that it actually overwrites!
			Mesh newMesh = new Mesh();
			System.DateTime epochStart = new System.DateTime(1970,1,1,8,0,0,System.DateTimeKind.Utc);
			double timestampTotalSeconds = (System.DateTime.UtcNow - epochStart).TotalSeconds;
			// Reusing the old mesh's name keeps it the same across rebuilds; only the first build
			// takes a new name from the seconds count.
			if( lastMesh != null )
			{
				//Copy off the name otherwise it destroys it
				newMesh.name = lastMesh.name;
				DestroyImmediate(lastMesh);
			}
			else
			{
				newMesh.name = "road_"+timestampTotalSeconds;
			}
			// N is the number of spine points; each per-row feature has N - 1 rows of quads.
			int N = spineSegs.Count;
			int numFaces = 0;
			int numTris = 0;
			numFaces += numSegs_CenterLeft*(spineSegs.Count-1);
			numFaces += numSegs_CenterRight*(spineSegs.Count-1);
			if( skinDouble_Bottom )
			{
				numFaces += numSegs_CenterLeft*(spineSegs.Count-1);
				numFaces += numSegs_CenterRight*(spineSegs.Count-1);
			}
			numFaces += numSegs_LaneLeft*(spineSegs.Count-1);
			numFaces += numSegs_LaneRight*(spineSegs.Count-1);
			numFaces += numSegs_SidewalkLeft*(spineSegs.Count-1);
			numFaces += numSegs_SidewalkRight*(spineSegs.Count-1);
			numFaces += numSegs_GroundLeft*(spineSegs.Count-1);
			numFaces += numSegs_GroundRight*(spineSegs.Count-1);
			numTris = numFaces * 2;
			int numUVs = numFaces * 4;
			int numTriVerts = numTris * 3;
			int c = 0; // faces processed
			int z = 0; // uvs processed
			int triC = 0; // tris processed
			int startV = 0; // where in the strips are we at?
			if( addBottom ) {
				if( skinDouble_Bottom )
				{
					numUVs += (N-1)*4*2;
					numTriVerts += (N-1)*6*2;
					numUVs += (N-1)*4*2;
					numTriVerts += (N-1)*6*2;
				}
				else
				{
					numUVs += (N-1)*4;
					numTriVerts += (N-1)*6;
				}
			}

			// With skinDouble_Bottom each cap is built once per half, so caps reserve two quads
			// instead of one.
			int perSide = skinDouble_Bottom ? 2 : 1; // e.g. left and right side
			if( addCaps ) {
				numUVs += 4 * perSide;
				numTriVerts += 6 * perSide;
			}
			if( addEndCaps ) {
				numUVs += 4 * perSide;
				numTriVerts += 6 * perSide;
			}

			if( barrierLeft ) {
				numUVs += ((N-1)*4*8) + 8; // (N-1) rows, 4 verts per barrier quad, 8 barrier quads, +8 top and bottom caps
				numTriVerts += ((N-1)*2*3*4) + 12; // (N-1) rows, 2 tris, 3 verts per tri, 8 quads, +12 for caps
			}
			if( barrierRight ) {
				numUVs += ((N-1)*4*8) + 8; // (N-1) rows, 4 verts per barrier quad, 8 barrier quads, +8 top and bottom caps
				numTriVerts += ((N-1)*2*3*4) + 12; // (N-1) rows, 2 tris, 3 verts per tri, 8 quads, +12 for caps
			}

			if( hasTunnel )
			{
				// Per tunnel segment there is an inner and an outer quad for each spine row, plus
				// one cap at each end. Example: 4 segments and 9 spine points give 4 * (8 * 2 + 2)
				// = 72 quads, or 288 vertices.
				numUVs += ((N-1) * numTunnelSegments * 4 * 2) + (numTunnelSegments*4*2);
				numTriVerts += ((N-1) * numTunnelSegments * 6 * 2) + (numTunnelSegments*6*2);
			}
			if( hasTunnelBeams )
			{
				// Per beam segment there are top, bottom and two side quads for each spine row,
				// plus a start cap and an end cap.
				numUVs += ((N-1) * tunnelBeamSegments * 4 * 4) + (tunnelBeamSegments*4*2);
				numTriVerts += ((N-1) * tunnelBeamSegments * 6 * 4) + (tunnelBeamSegments*6*2);
			}
			if( hasTunnelRings ) {
				// Room for four quads per ring segment at every spine index, the most the ring
				// spacing test can select.
				numUVs += (N * tunnelRingSegments * 4 * 4);
				numTriVerts += (N * tunnelRingSegments * 6 * 4);
			}
			numUVs += 6*4*numCubes;
			numTriVerts += 6*2*3*numCubes; // 12 tris per cube!

			Vector2[] uvs = new Vector2[numUVs];
			Vector3[] verts = new Vector3[numUVs];
			int[] tris = new int[numTriVerts];
			// Index of the spine column inside each strip. All left rows come first, plus the seam
			// and under-left rows under skinDouble_Bottom; with defaults it is 1 + 3 + 1 + 1 = 6.
			int seg__CenterRight = numSegs_GroundLeft+numSegs_SidewalkLeft+numSegs_LaneLeft+numSegs_CenterLeft;
			if( skinDouble_Bottom ) seg__CenterRight += (numSegs_CenterLeft+1);




			// Main road surface. Quad c2 joins columns c2 and c2 + 1 of strip i to the same
			// columns of strip i + 1; the last strip and the last column start no quad.
			for( int i = 0; i < strips.Count; i++ )
			{
				bool lastI = (i == (strips.Count-1));
				int slideIdx = UVSlide ? i % UVSlideScale : 0;
				int slideScale = UVSlide ? UVSlideScale : 0;
				for( int c2 = 0; c2 < strips[i].Count; c2++ )
				{
					bool atEnd = (c2 == strips[i].Count-1);
					if( !lastI && !atEnd )
					{
						int workr1 = c;
						int workr2 = c+1;
						int workr3 = c+2;
						int workr4 = c+3;

						// Skin choice by column, traced with the default counts and the spine at
						// index 6. Quad 0 (ground to outer sidewalk) takes skin_Ground, quads 1
						// and 2 skin_Sidewalk, and quad 3 (inner raised sidewalk row to lane edge)
						// skin_Step. Quad 4 takes skin_Lane, quad 5 skin_Center and quad 6
						// skin_Center flipped. Quad 7 takes skin_Lane, quad 8 skin_Step, quads 9
						// and 10 skin_Sidewalk and quad 11 skin_Ground. In the if chain below, the
						// first matching test wins.
						bool isCenter = (c2 < seg__CenterRight);
						bool isCenterTwo = (c2 >= seg__CenterRight);
						bool isCarriageWayLeft = (c2 < seg__CenterRight - numSegs_CenterLeft);
						bool isCarriageWayRight = (c2 >= seg__CenterRight + numSegs_CenterRight);

						bool isLanePulloutRaisedLeft = (c2 == seg__CenterRight - numSegs_LaneLeft - numSegs_CenterLeft - 1) && leftSidewalkRaised;
						bool isLanePulloutRaisedRight = (c2 == seg__CenterRight + numSegs_CenterRight + numSegs_LaneRight) && rightSidewalkRaised;

						bool isLanePulloutLeft = (c2 <= seg__CenterRight - numSegs_LaneLeft - numSegs_CenterLeft - 1) && !isLanePulloutRaisedLeft;
						bool isLanePulloutRight = (c2 >= seg__CenterRight + numSegs_CenterRight + numSegs_LaneRight) && !isLanePulloutRaisedRight;

						bool isSidewalkLeft = c2 < seg__CenterRight - numSegs_LaneLeft - numSegs_CenterLeft - numSegs_SidewalkLeft;
						bool isSidewalkRight = (c2 >= seg__CenterRight + numSegs_LaneRight + numSegs_CenterRight + numSegs_SidewalkRight);
						bool isGroundLeft = c2 < seg__CenterRight - numSegs_LaneLeft - numSegs_CenterLeft - numSegs_SidewalkLeft - numSegs_GroundLeft;
						bool isGroundRight = c2 >= seg__CenterRight + numSegs_LaneRight + numSegs_CenterRight + numSegs_SidewalkRight + numSegs_GroundRight;

						bool skip = false;
						// Under skinDouble_Bottom, centre-range quads that are not carriage-way
						// quads are left out; any quad classed as ground is always left out.
						if( skinDouble_Bottom )
						{
							if( isCenter || isCenterTwo )
							{
								if( !isCarriageWayRight && !isCarriageWayLeft ) {
									skip = true;
								}
							}
						}
						if( isGroundLeft || isGroundRight )
						{
							skip = true;
						}
						


						if( skip ) continue;

						// Vertex order is (i, c2), (i + 1, c2), (i + 1, c2 + 1), (i, c2 + 1),
						// going around the quad's edge as every quad in this method does.
						triC = RoadUVs.setTri(c,triC,tris,true);

						int off = c2;
						int off2 = c2+1;


						verts[workr1] = strips[i][off];
						c++;
						verts[workr2] = strips[i+1][off];
						c++;
						verts[workr3] = strips[i+1][off2];
						c++;
						verts[workr4] = strips[i][off2];
						c++;

						if( isSidewalkLeft || isSidewalkRight ) {
							bool flip = isSidewalkRight && skinFlip_Ground_Right;
							z = RoadUVs.setUV(z,uvs,skin_Ground,flip,skinRotate_Ground, 0, skinWidth_Ground);
						} else if( isLanePulloutRaisedLeft || isLanePulloutRaisedRight ) {
							z = RoadUVs.setUV(z,uvs,skin_Step,false,skinRotate_Step, 0, skinWidth_Step);
						} else if( isLanePulloutLeft || isLanePulloutRight ) {
							z = RoadUVs.setUV(z,uvs,skin_Sidewalk,false,skinRotate_Sidewalk, 0, skinWidth_Sidewalk);
						} else if( isCarriageWayLeft || isCarriageWayRight ) {
							int skipMiddle = 0;
							if( !skinDouble_Lane && isCarriageWayRight ) { skipMiddle = 1; }
							if( !skinDouble_Lane && isCarriageWayLeft ) { skipMiddle = -1; }

							// The sign of the lane width tells setUV the side: positive on the
							// left, negative on the right.
							float LorR = isCarriageWayLeft ? 1 : -1;
							z = RoadUVs.setUV(z,uvs,skin_Lane,false,skinRotate_Lane, skipMiddle, skinWidth_Lane * LorR, slideIdx, slideScale);
						} else if( isCenter || isCenterTwo ) {
							if( isCenter ) {
								z = RoadUVs.setUV(z,uvs,skin_Center,false,skinRotate_Center, 0, skinWidth_Center);
							} else if( isCenterTwo ) {
								z = RoadUVs.setUV(z,uvs,skin_Center,true,skinRotate_Center, 0, skinWidth_Center);
							}
						} else {
							z = RoadUVs.setUV(z,uvs,skin_Other,false, skinRotate_Other, 0, 1);
						}
					}
					startV++;
				}
			}


			// Tunnel shell. Each segment i pairs with the next one around, (i + 1) % count, which
			// closes the ring, giving an inner and an outer quad per spine row. Caps then join
			// inner and outer at the first and last spine points. The inner quad lists the next
			// segment before this one and the outer quad lists this one first, so the two surfaces
			// wind in opposite directions.
			if( hasTunnel )
			{
				int slideIdx = 0;
				int slideScale = 0;
				for( int i = 0; i < numTunnelSegments; i++ )
				{
					int nextWorkingTunnelSegment = (i+1) % numTunnelSegments;
					bool flipTextures = false;
					// Flipping toggles only on segments chosen by the spacing test; spacing and
					// offset are clamped in place as for rings.
					if( tunnelFlippedSkinSpacing > -1 ) {
						if( tunnelFlippedSkinSpacing < 1 ) tunnelFlippedSkinSpacing = 1;
						if( tunnelFlippedSkinOffset >= tunnelFlippedSkinSpacing ) tunnelFlippedSkinOffset = tunnelFlippedSkinSpacing - 1;
						if( i % tunnelFlippedSkinSpacing == tunnelFlippedSkinOffset ) {
							flipTextures = !flipTextures;
						}
					}
					int workr1 = c;
					int workr2 = c+1;
					int workr3 = c+2;
					int workr4 = c+3;
					for( int i2 = 0; i2 < N-1; i2++ ) {
						slideIdx = UVSlide ? i2 % UVSlideScale : 0;
						slideScale = UVSlide ? UVSlideScale : 0;
						workr1 = c;
						workr2 = c+1;
						workr3 = c+2;
						workr4 = c+3;

						triC = RoadUVs.setTri(c,triC,tris,true);
						z = RoadUVs.setUV(z,uvs,skin_Tunnel,flipTextures,skinRotate_Tunnel, 0, skinWidth_Tunnel, slideIdx, slideScale);
						verts[workr1] = tunnelStrips[nextWorkingTunnelSegment][i2];
						c++;
						verts[workr2] = tunnelStrips[nextWorkingTunnelSegment][i2+1];
						c++;
						verts[workr3] = tunnelStrips[i][i2+1];
						c++;
						verts[workr4] = tunnelStrips[i][i2];
						c++;

						workr1 = c;
						workr2 = c+1;
						workr3 = c+2;
						workr4 = c+3;


						triC = RoadUVs.setTri(c,triC,tris,true);
						z = RoadUVs.setUV(z,uvs,skin_Tunnel,flipTextures,skinRotate_Tunnel, 0, skinWidth_Tunnel, slideIdx, slideScale);
						verts[workr1] = tunnelStripsOuter[i][i2];
						c++;
						verts[workr2] = tunnelStripsOuter[i][i2+1];
						c++;
						verts[workr3] = tunnelStripsOuter[nextWorkingTunnelSegment][i2+1];
						c++;
						verts[workr4] = tunnelStripsOuter[nextWorkingTunnelSegment][i2];
						c++;
						startV+=2;
					}
					// Caps use 1 % UVSlideScale as their slide index.
					slideIdx = UVSlide ? 1 % UVSlideScale : 0;
					slideScale = UVSlide ? UVSlideScale : 0;
					//Inner
					workr1 = c;
					workr2 = c+1;
					workr3 = c+2;
					workr4 = c+3;

					triC = RoadUVs.setTri(c,triC,tris,true);
					z = RoadUVs.setUV(z,uvs,skin_Tunnel,flipTextures,skinRotate_Tunnel, 0, skinWidth_Tunnel, slideIdx, slideScale);
					verts[workr1] = tunnelStrips[i][0];
					c++;
					verts[workr2] = tunnelStripsOuter[i][0];
					c++;
					verts[workr3] = tunnelStripsOuter[nextWorkingTunnelSegment][0];
					c++;
					verts[workr4] = tunnelStrips[nextWorkingTunnelSegment][0];
					c++;

					// Outer
					workr1 = c;
					workr2 = c+1;
					workr3 = c+2;
					workr4 = c+3;

					triC = RoadUVs.setTri(c,triC,tris,false);
					z = RoadUVs.setUV(z,uvs,skin_Tunnel,flipTextures,skinRotate_Tunnel, 0, skinWidth_Tunnel, slideIdx, slideScale);
					verts[workr1] = tunnelStrips[i][N-1];
					c++;
					verts[workr2] = tunnelStripsOuter[i][N-1];
					c++;
					verts[workr3] = tunnelStripsOuter[nextWorkingTunnelSegment][N-1];
					c++;
					verts[workr4] = tunnelStrips[nextWorkingTunnelSegment][N-1];
					c++;
					startV+=2;
				}
			}

			// Rings!
			if( hasTunnelRings ) {
				int slideIdx = 0;
				int slideScale = 0;
				for( int i = 0; i < tunnelRingSegments; i++ )
				{
					int nextWorkingTunnelSegment = (i+1) % tunnelRingSegments;
					int workr1 = c;
					int workr2 = c+1;
					int workr3 = c+2;
					int workr4 = c+3;
					for( int i2 = 0; i2 < N; i2++ ) {
						if( tunnelRingSpacing < 1 ) tunnelRingSpacing = 1;
						if( tunnelRingOffset >= tunnelRingSpacing ) tunnelRingOffset = tunnelRingSpacing - 1;
						if( i2 % tunnelRingSpacing == tunnelRingOffset )
						{
							float depth3 = lengthSegs;
							float percent3 = i2 / depth3;
							if( percent3 > 1 ) percent3 = 1;
							float inverse_percent3 = 1-percent3;
							float ringLength = percent3 * tunnelRingLengthEnd + inverse_percent3 * tunnelRingLengthStart;

							slideIdx = UVSlide ? i2 % UVSlideScale : 0;
							slideScale = UVSlide ? UVSlideScale : 0;
							Vector3 ringDir = Vector3.zero;
							Vector3 ringDir2 = Vector3.zero;
							Vector3 ringNextDir = Vector3.zero;
							Vector3 ringNextDir2 = Vector3.zero;
							// The tangent is the sum of the forward difference, used only while i2
							// < N - 2, and the backward difference, used while i2 > 0, and is then
							// normalized. Example with 9 points: index 0 uses only the forward
							// difference, and indices 7 and 8 only the backward one.
							if( i2 < N-2 ) {
								ringDir += tunnelRings[i][i2+1] - tunnelRings[i][i2];
								ringDir2 += tunnelRingsOuter[i][i2+1] - tunnelRingsOuter[i][i2];
								ringNextDir += tunnelRings[nextWorkingTunnelSegment][i2+1] - tunnelRings[nextWorkingTunnelSegment][i2];
								ringNextDir2 += tunnelRingsOuter[nextWorkingTunnelSegment][i2+1] - tunnelRingsOuter[nextWorkingTunnelSegment][i2];
							}
							if( i2 > 0 ) {
								ringDir += tunnelRings[i][i2] - tunnelRings[i][i2-1];
								ringDir2 += tunnelRingsOuter[i][i2] - tunnelRingsOuter[i][i2-1];
								ringNextDir += tunnelRings[nextWorkingTunnelSegment][i2] - tunnelRings[nextWorkingTunnelSegment][i2-1];
								ringNextDir2 += tunnelRingsOuter[nextWorkingTunnelSegment][i2] - tunnelRingsOuter[nextWorkingTunnelSegment][i2-1];

							}
							ringDir.Normalize();
							ringDir2.Normalize();
							ringNextDir.Normalize();
							ringNextDir2.Normalize();
							ringDir *= ringLength;
							ringDir2 *= ringLength;
							ringNextDir *= ringLength;
							ringNextDir2 *= ringLength;

							Vector3 left_Inner = tunnelRings[i][i2] + -ringDir;
							Vector3 left_Outer = tunnelRingsOuter[i][i2] - ringDir2;

							Vector3 right_Outer = tunnelRingsOuter[nextWorkingTunnelSegment][i2] - ringNextDir2;
							Vector3 right_Inner = tunnelRings[nextWorkingTunnelSegment][i2] - ringNextDir;

							Vector3 left_Inner_2 = tunnelRings[i][i2] + ringDir;
							Vector3 left_Outer_2 = tunnelRingsOuter[i][i2] + ringDir2;

							Vector3 right_Outer_2 = tunnelRingsOuter[nextWorkingTunnelSegment][i2] + ringNextDir2;
							Vector3 right_Inner_2 = tunnelRings[nextWorkingTunnelSegment][i2] + ringNextDir;

							workr1 = c;
							workr2 = c+1;
							workr3 = c+2;
							workr4 = c+3;

							triC = RoadUVs.setTri(c,triC,tris,true);
							z = RoadUVs.setUV(z,uvs,skin_TunnelRings,false,skinRotate_TunnelRings, 0, skinWidth_TunnelRings, slideIdx, slideScale);
							// 1,2,3,4 block back then going around
							verts[workr1] = left_Outer;
							c++;
							verts[workr2] = right_Outer;
							c++;
							verts[workr3] = right_Inner;
							c++;
							verts[workr4] = left_Inner;
							c++;
							startV++;

							workr1 = c;
							workr2 = c+1;
							workr3 = c+2;
							workr4 = c+3;


							triC = RoadUVs.setTri(c,triC,tris,true);
							z = RoadUVs.setUV(z,uvs,skin_TunnelRings,true,skinRotate_TunnelRings, 0, skinWidth_TunnelRings, slideIdx, slideScale);
							// 1,2,3,4 block back then going around
							verts[workr1] = left_Outer_2;
							c++;
							verts[workr2] = right_Outer_2;
							c++;
							verts[workr3] = right_Outer;
							c++;
							verts[workr4] = left_Outer;
							c++;
							startV++;

							workr1 = c;
							workr2 = c+1;
							workr3 = c+2;
							workr4 = c+3;

							triC = RoadUVs.setTri(c,triC,tris,false);
							z = RoadUVs.setUV(z,uvs,skin_TunnelRings,true,skinRotate_TunnelRings, 0, skinWidth_TunnelRings, slideIdx, slideScale);
							// 1,2,3,4 block back then going around
							verts[workr1] = left_Outer_2;
							c++;
							verts[workr2] = right_Outer_2;
							c++;
							verts[workr3] = right_Inner_2;
							c++;
							verts[workr4] = left_Inner_2;
							c++;
							startV++;

							workr1 = c;
							workr2 = c+1;
							workr3 = c+2;
							workr4 = c+3;

							triC = RoadUVs.setTri(c,triC,tris,false);
							z = RoadUVs.setUV(z,uvs,skin_TunnelRings,false,skinRotate_TunnelRings, 0, skinWidth_TunnelRings, slideIdx, slideScale);
							// 1,2,3,4 block back then going around
							verts[workr1] = left_Inner_2;
							c++;
							verts[workr2] = right_Inner_2;
							c++;
							verts[workr3] = right_Inner;
							c++;
							verts[workr4] = left_Inner;
							c++;
							startV++;
						}
					}
				}
			}
			// Beams. Each beam segment becomes a box running along the tunnel. It has a start cap
			// at the first row, an end cap at the last row (i2 == Count - 2), and top, bottom and
			// two side quads for every row.
			if( hasTunnelBeams ) {
				int slideIdx = 0;
				int slideScale = 0;
				for( int i = 0; i < tunnelBeamSegments; i++ ) {
					// grab 4 beam strips
					// link each one separately
					// individual UVs
					int workr1 = c;
					int workr2 = c+1;
					int workr3 = c+2;
					int workr4 = c+3;
					for( int i2 = 0; i2 < N-1; i2++ ) {
						slideIdx = UVSlide ? i2 % UVSlideScale : 0;
						slideScale = UVSlide ? UVSlideScale : 0;


						Vector3 B_L1 = beamStripsBL[i][i2];
						Vector3 T_L1 = beamStripsTL[i][i2];
						Vector3 T_R1 = beamStripsTR[i][i2];
						Vector3 B_R1 = beamStripsBR[i][i2];

						Vector3 B_L2 = beamStripsBL[i][i2+1];
						Vector3 T_L2 = beamStripsTL[i][i2+1];
						Vector3 T_R2 = beamStripsTR[i][i2+1];
						Vector3 B_R2 = beamStripsBR[i][i2+1];
						if( i2 == 0 )
						{
							workr1 = c;
							workr2 = c+1;
							workr3 = c+2;
							workr4 = c+3;
							triC = RoadUVs.setTri(c,triC,tris,false);
							z = RoadUVs.setUV(z,uvs,skin_TunnelBeams,true,skinRotate_TunnelBeams, 0, skinWidth_TunnelBeams, slideIdx, slideScale);
							verts[workr1] = B_L1;
							c++;
							verts[workr2] = T_L1;
							c++;
							verts[workr3] = T_R1;
							c++;
							verts[workr4] = B_R1;
							c++;
							startV++;
						}
						if( i2 == spineSegs.Count-2 )
						{
							workr1 = c;
							workr2 = c+1;
							workr3 = c+2;
							workr4 = c+3;
							triC = RoadUVs.setTri(c,triC,tris,true);
							z = RoadUVs.setUV(z,uvs,skin_TunnelBeams,false,skinRotate_TunnelBeams, 0, skinWidth_TunnelBeams, slideIdx, slideScale);
							verts[workr1] = B_L2;
							c++;
							verts[workr2] = T_L2;
							c++;
							verts[workr3] = T_R2;
							c++;
							verts[workr4] = B_R2;
							c++;
							startV++;
						}

						workr1 = c;
						workr2 = c+1;
						workr3 = c+2;
						workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,false);
						z = RoadUVs.setUV(z,uvs,skin_TunnelBeams,true,skinRotate_TunnelBeams, 0, skinWidth_TunnelBeams, slideIdx, slideScale);
						verts[workr1] = T_L1;
						c++;
						verts[workr2] = T_L2;
						c++;
						verts[workr3] = T_R2;
						c++;
						verts[workr4] = T_R1;
						c++;
						startV++;

						workr1 = c;
						workr2 = c+1;
						workr3 = c+2;
						workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,true);
						z = RoadUVs.setUV(z,uvs,skin_TunnelBeams,false,skinRotate_TunnelBeams, 0, skinWidth_TunnelBeams, slideIdx, slideScale);
						verts[workr1] = B_L1;
						c++;
						verts[workr2] = B_L2;
						c++;
						verts[workr3] = B_R2;
						c++;
						verts[workr4] = B_R1;
						c++;
						startV++;

						workr1 = c;
						workr2 = c+1;
						workr3 = c+2;
						workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,false);
						z = RoadUVs.setUV(z,uvs,skin_TunnelBeams,true,skinRotate_TunnelBeams, 0, skinWidth_TunnelBeams, slideIdx, slideScale);
						verts[workr1] = B_L1;
						c++;
						verts[workr2] = B_L2;
						c++;
						verts[workr3] = T_L2;
						c++;
						verts[workr4] = T_L1;
						c++;
						startV++;

						workr1 = c;
						workr2 = c+1;
						workr3 = c+2;
						workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,false);
						z = RoadUVs.setUV(z,uvs,skin_TunnelBeams,true,skinRotate_TunnelBeams, 0, skinWidth_TunnelBeams, slideIdx, slideScale);
						verts[workr1] = T_R1;
						c++;
						verts[workr2] = T_R2;
						c++;
						verts[workr3] = B_R2;
						c++;
						verts[workr4] = B_R1;
						c++;
						startV++;
					}
				}
			}
			// Without skinDouble_Bottom, one quad per row joins the outermost left column to the
			// outermost right, closing the underside in a single flat face.
			if( addBottom ) {
				if( !skinDouble_Bottom ) {
					for( int i = 0; i < strips.Count-1; i++ )
					{
						int off = 0;
						int off2 = strips[i].Count-1;

						int workr1 = c;
						int workr2 = c+1;
						int workr3 = c+2;
						int workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,skinFlip_Bottom_Normals);
						z = RoadUVs.setUV(z,uvs,skin_Bottom,false,skinRotate_Bottom, 0, 1);
						verts[workr1] = strips[i][off];
						c++;
						verts[workr2] = strips[i+1][off];
						c++;
						verts[workr3] = strips[i+1][off2];
						c++;
						verts[workr4] = strips[i][off2];
						c++;
						startV++;
					}
				}
				else
				{
					// With skinDouble_Bottom there are four bottom strips. With default counts,
					// the strip columns run 0 seam, 1 under-left, 2 left ground, up to 7 left
					// centre, 8 spine, 9 right centre, up to 14 right ground, 15 under-right and
					// 16 seam. The first loop joins columns 2 and 1, the second 15 and 14, the
					// third 7 and 1, and the fourth 15 and 9.
					for( int i = 0; i < strips.Count-1; i++ )
					{
						int off = numSegs_CenterLeft+1;
						int off2 = numSegs_CenterLeft;
						int slideIdx = UVSlide ? i % UVSlideScale : 0;
						int slideScale = UVSlide ? UVSlideScale : 0;

						int workr1 = c;
						int workr2 = c+1;
						int workr3 = c+2;
						int workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,skinFlip_Bottom_Normals);
						z = RoadUVs.setUV(z,uvs,skin_Bottom,false,skinRotate_Bottom, 0, 1, slideIdx, slideScale);
						verts[workr1] = strips[i][off];
						c++;
						verts[workr2] = strips[i+1][off];
						c++;
						verts[workr3] = strips[i+1][off2];
						c++;
						verts[workr4] = strips[i][off2];
						c++;
						startV++;
					}
					//Right side of left side
					for( int i = 0; i < strips.Count-1; i++ )
					{
						int off = strips[i].Count-numSegs_CenterRight-1;
						int off2 = strips[i].Count-numSegs_CenterRight-2;
						int slideIdx = UVSlide ? i % UVSlideScale : 0;
						int slideScale = UVSlide ? UVSlideScale : 0;

						int workr1 = c;
						int workr2 = c+1;
						int workr3 = c+2;
						int workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,skinFlip_Bottom_Normals);
						z = RoadUVs.setUV(z,uvs,skin_Bottom,false,skinRotate_Bottom, 0, 1, slideIdx, slideScale);
						verts[workr1] = strips[i][off];
						c++;
						verts[workr2] = strips[i+1][off];
						c++;
						verts[workr3] = strips[i+1][off2];
						c++;
						verts[workr4] = strips[i][off2];
						c++;
						startV++;
					}


					///////////////////////////////////////////////////////////////////////////
					for( int i = 0; i < strips.Count-1; i++ )
					{
						int off = seg__CenterRight  - numSegs_CenterLeft;
						int off2 = numSegs_CenterLeft;
						int slideIdx = UVSlide ? i % UVSlideScale : 0;
						int slideScale = UVSlide ? UVSlideScale : 0;

						int workr1 = c;
						int workr2 = c+1;
						int workr3 = c+2;
						int workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,true);
						z = RoadUVs.setUV(z,uvs,skin_Center,false,skinRotate_Center, 0, 1, slideIdx, slideScale);
						verts[workr1] = strips[i][off];
						c++;
						verts[workr2] = strips[i+1][off];
						c++;
						verts[workr3] = strips[i+1][off2];
						c++;
						verts[workr4] = strips[i][off2];
						c++;
						startV++;
					}
					//Right side of left side
					for( int i = 0; i < strips.Count-1; i++ )
					{
						int off = strips[i].Count-numSegs_CenterRight-1;
						int off2 = seg__CenterRight+numSegs_CenterRight;
						int slideIdx = UVSlide ? i % UVSlideScale : 0;
						int slideScale = UVSlide ? UVSlideScale : 0;

						int workr1 = c;
						int workr2 = c+1;
						int workr3 = c+2;
						int workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,true);
						z = RoadUVs.setUV(z,uvs,skin_Center,false,skinRotate_Center, 0, 1, slideIdx, slideScale);
						verts[workr1] = strips[i][off];
						c++;
						verts[workr2] = strips[i+1][off];
						c++;
						verts[workr3] = strips[i+1][off2];
						c++;
						verts[workr4] = strips[i][off2];
						c++;
						startV++;
					}
				}
			}
			// Start cap: one quad on the first strip through four columns. Without the double
			// bottom and with defaults, they are 0 (left ground), 1 (outer left sidewalk), 11
			// (outer right sidewalk) and 12 (right ground). With skinDouble_Bottom, the first pass
			// covers the left half and the second the right half.
			if( addCaps ) {
				int capPasses = skinDouble_Bottom ? 2 : 1;
				for( int pass = 0; pass < capPasses; pass++ )
				{
					bool doneStartP2 = (pass > 0);
					// As the first version
					int off = 0;
					int off2r = seg__CenterRight  - numSegs_CenterLeft - numSegs_LaneLeft - numSegs_SidewalkLeft;
					int off4r = seg__CenterRight + numSegs_CenterRight + numSegs_LaneRight + numSegs_SidewalkRight;
					int off3 = off2r-1;
					int off5 = off4r+1;
					if( skinDouble_Bottom ) {
						if( !doneStartP2 )
						{
							off4r = seg__CenterRight - numSegs_CenterLeft;
							off2r = seg__CenterRight  - numSegs_CenterLeft - numSegs_LaneLeft - numSegs_SidewalkLeft;
							off3 = off2r-1;
							off5 = numSegs_CenterLeft;
						}
						else
						{
							off2r =  seg__CenterRight + numSegs_CenterRight;
							off4r = seg__CenterRight + numSegs_CenterRight + numSegs_LaneRight + numSegs_SidewalkRight;
							off5 = off4r+1;
							off3 = strips[off].Count - numSegs_CenterRight - 1;
						}
					}


					int work1 = c;
					int work2 = c+1;
					int work3 = c+2;
					int work4 = c+3;
					triC = RoadUVs.setTri(c,triC,tris,true);
					z = RoadUVs.setUV(z,uvs,skin_Caps,false,skinRotate_Caps, 0, 1);
					verts[work1] = strips[off][off3];
					c++;
					verts[work2] = strips[off][off2r];
					c++;
					verts[work3] = strips[off][off4r];
					c++;
					verts[work4] = strips[off][off5];
					c++;
					startV++;
				}
			}
			// End cap: the same columns on the last strip, wound the other way.
			if( addEndCaps ) {
				int capPasses = skinDouble_Bottom ? 2 : 1;
				for( int pass = 0; pass < capPasses; pass++ )
				{
					bool doneStartP2 = (pass > 0);
					// As the first version
					int off = strips.Count-1;
					int off2r = seg__CenterRight  - numSegs_CenterLeft - numSegs_LaneLeft - numSegs_SidewalkLeft;
					int off4r = seg__CenterRight + numSegs_CenterRight + numSegs_LaneRight + numSegs_SidewalkRight;
					int off3 = off2r-1;
					int off5 = off4r+1;
					if( skinDouble_Bottom ) {
						if( !doneStartP2 )
						{
							off4r = seg__CenterRight - numSegs_CenterLeft;
							off2r = seg__CenterRight  - numSegs_CenterLeft - numSegs_LaneLeft - numSegs_SidewalkLeft;
							off3 = off2r-1;
							off5 = numSegs_CenterLeft;
						}
						else
						{
							off2r =  seg__CenterRight + numSegs_CenterRight;
							off4r = seg__CenterRight + numSegs_CenterRight + numSegs_LaneRight + numSegs_SidewalkRight;
							off5 = off4r+1;
							off3 = strips[off].Count - numSegs_CenterRight - 1;
						}
					}

					int work1 = c;
					int work2 = c+1;
					int work3 = c+2;
					int work4 = c+3;
					triC = RoadUVs.setTri(c,triC,tris,false);
					z = RoadUVs.setUV(z,uvs,skin_Caps,false,skinRotate_Caps, 0, 1);
					verts[work1] = strips[off][off3];
					c++;
					verts[work2] = strips[off][off2r];
					c++;
					verts[work3] = strips[off][off4r];
					c++;
					verts[work4] = strips[off][off5];
					c++;
					startV++;
				}
			}

			// Each box reads its eight corners starting at offsetI: the bottom face from 0 to 3,
			// the top face from 4 to 7, then four sides. Each side pairs two bottom corners with
			// the top corners above them.
			for( int i = 0; i < numCubes; i++ )
			{
				int offsetI = i * 8;
				// bottom - 1-4
				int work1 = c;
				int work2 = c+1;
				int work3 = c+2;
				int work4 = c+3;
				triC = RoadUVs.setTri(c,triC,tris,false);
				z = RoadUVs.setUV(z,uvs,skin_Cubes,false,skinRotate_Cubes, 0, 1);
				verts[work1] = leftRightPostBottomsTops[offsetI];
				c++;
				verts[work2] = leftRightPostBottomsTops[offsetI+1];
				c++;
				verts[work3] = leftRightPostBottomsTops[offsetI+2];
				c++;
				verts[work4] = leftRightPostBottomsTops[offsetI+3];
				c++;
				// top - 5-8
				work1 = c;
				work2 = c+1;
				work3 = c+2;
				work4 = c+3;
				triC = RoadUVs.setTri(c,triC,tris,true);
				z = RoadUVs.setUV(z,uvs,skin_Cubes,false,skinRotate_Cubes, 0, 1);
				verts[work1] = leftRightPostBottomsTops[offsetI+4];
				c++;
				verts[work2] = leftRightPostBottomsTops[offsetI+5];
				c++;
				verts[work3] = leftRightPostBottomsTops[offsetI+6];
				c++;
				verts[work4] = leftRightPostBottomsTops[offsetI+7];
				c++;

				// side 1
				work1 = c;
				work2 = c+1;
				work3 = c+2;
				work4 = c+3;
				triC = RoadUVs.setTri(c,triC,tris,true);
				z = RoadUVs.setUV(z,uvs,skin_Cubes,false,skinRotate_Cubes, 0, 1);
				verts[work1] = leftRightPostBottomsTops[offsetI];
				c++;
				verts[work2] = leftRightPostBottomsTops[offsetI+4];
				c++;
				verts[work3] = leftRightPostBottomsTops[offsetI+7];
				c++;
				verts[work4] = leftRightPostBottomsTops[offsetI+3];
				c++;
				// side 2
				work1 = c;
				work2 = c+1;
				work3 = c+2;
				work4 = c+3;
				triC = RoadUVs.setTri(c,triC,tris,true);
				z = RoadUVs.setUV(z,uvs,skin_Cubes,false,skinRotate_Cubes, 0, 1);
				verts[work1] = leftRightPostBottomsTops[offsetI+2];
				c++;
				verts[work2] = leftRightPostBottomsTops[offsetI+6];
				c++;
				verts[work3] = leftRightPostBottomsTops[offsetI+5];
				c++;
				verts[work4] = leftRightPostBottomsTops[offsetI+1];
				c++;

				// side 3
				work1 = c;
				work2 = c+1;
				work3 = c+2;
				work4 = c+3;
				triC = RoadUVs.setTri(c,triC,tris,true);
				z = RoadUVs.setUV(z,uvs,skin_Cubes,false,skinRotate_Cubes, 0, 1);
				verts[work1] = leftRightPostBottomsTops[offsetI+1];
				c++;
				verts[work2] = leftRightPostBottomsTops[offsetI+5];
				c++;
				verts[work3] = leftRightPostBottomsTops[offsetI+4];
				c++;
				verts[work4] = leftRightPostBottomsTops[offsetI];
				c++;
				// side 4
				work1 = c;
				work2 = c+1;
				work3 = c+2;
				work4 = c+3;
				triC = RoadUVs.setTri(c,triC,tris,true);
				z = RoadUVs.setUV(z,uvs,skin_Cubes,false,skinRotate_Cubes, 0, 1);
				verts[work1] = leftRightPostBottomsTops[offsetI+3];
				c++;
				verts[work2] = leftRightPostBottomsTops[offsetI+7];
				c++;
				verts[work3] = leftRightPostBottomsTops[offsetI+6];
				c++;
				verts[work4] = leftRightPostBottomsTops[offsetI+2];
				c++;

				startV += 4;
			}

			// Barriers. Passes 0 to 3 build the left barrier and passes 4 to 7 the right. Within a
			// side, the passes are the bottom surface (rows 0 and 1 of the bottoms), the top
			// surface (rows 0 and 1 of the tops), the inner wall (row 0 of tops and bottoms) and
			// the outer wall (row 1). With one side enabled, only that side's four passes run.
			if( barrierLeft || barrierRight )
			{
				// At beginning we need caps... so 2 end loops
				int buildStartLoop = 0;
				int buildEndLoop = 8;
				if( barrierLeft && barrierRight )
				{
					buildStartLoop = 0;
					buildEndLoop = 8;
				}
				if( barrierLeft && !barrierRight )
				{
					buildStartLoop = 0;
					buildEndLoop = 4;
				}
				if( !barrierLeft && barrierRight )
				{
					buildStartLoop = 4;
					buildEndLoop = 8;
				}
				for( int startLoop = buildStartLoop; startLoop < buildEndLoop; startLoop++ )
				{
					bool invertNormals = false;
					int workList = 0;
					int workList2 = 1;
					List<List<Vector3>> buildList = leftBarrierBottoms;
					List<List<Vector3>> buildList2 = leftBarrierBottoms;
					if( startLoop == 1 ) buildList = leftBarrierTops;
					if( startLoop == 1 ) buildList2 = leftBarrierTops;
					if( startLoop == 1 ) invertNormals = true;
					if( startLoop == 2 ) buildList = leftBarrierBottoms;
					if( startLoop == 2 ) buildList2 = leftBarrierTops;
					if( startLoop == 2 ) invertNormals = true;
					if( startLoop == 2 ) workList2 = 0;
					if( startLoop == 3 ) buildList = leftBarrierBottoms;
					if( startLoop == 3 ) buildList2 = leftBarrierTops;
					if( startLoop == 3 ) invertNormals = false;
					if( startLoop == 3 ) workList = 1;
					if( startLoop == 4 ) buildList = rightBarrierBottoms;
					if( startLoop == 4 ) buildList2 = rightBarrierBottoms;
					if( startLoop == 4 ) invertNormals = true;
					if( startLoop == 5 ) buildList = rightBarrierTops;
					if( startLoop == 5 ) buildList2 = rightBarrierTops;
					if( startLoop == 5 ) invertNormals = false;
					if( startLoop == 6 ) buildList = rightBarrierTops;
					if( startLoop == 6 ) buildList2 = rightBarrierBottoms;
					if( startLoop == 6 ) invertNormals = true;
					if( startLoop == 6 ) workList2 = 0;
					if( startLoop == 7 ) buildList = rightBarrierBottoms;
					if( startLoop == 7 ) buildList2 = rightBarrierTops;
					if( startLoop == 7 ) invertNormals = true;
					if( startLoop == 7 ) workList = 1;
					for( int i = 0; i < N-1; i++ )
					{
						int slideIdx = UVSlide ? i % UVSlideScale : 0;
						int slideScale = UVSlide ? UVSlideScale : 0;
						int workr1 = c;
						int workr2 = c+1;
						int workr3 = c+2;
						int workr4 = c+3;
						triC = RoadUVs.setTri(c,triC,tris,invertNormals);
						z = RoadUVs.setUV(z,uvs,skin_Barrier,false,skinRotate_Barrier, 0, 1, slideIdx, slideScale);
						verts[workr1] = buildList2[workList][i];
						c++;
						verts[workr2] = buildList2[workList][i+1];
						c++;
						verts[workr3] = buildList[workList2][i+1];
						c++;
						verts[workr4] = buildList[workList2][i];
						c++;
						startV+=1;
					}
				}

				// Build caps
				bool flipCap = false;
				// Caps close each barrier's cross-section at the first and last spine points from
				// rows 0 and 1 of the bottoms and tops. Left and right use opposite windings, and
				// the start and end caps swap them.
				int work1 = c;
				int work2 = c+1;
				int work3 = c+2;
				int work4 = c+3;
				if( barrierLeft )
				{
					work1 = c;
					work2 = c+1;
					work3 = c+2;
					work4 = c+3;
					flipCap = false;
					z = RoadUVs.setUV(z,uvs,skin_Barrier,false,skinRotate_Barrier, 0, 1);
					triC = RoadUVs.setTri(c,triC,tris,flipCap);
					verts[work1] = leftBarrierBottoms[0][0];
					c++;
					verts[work2] = leftBarrierTops[0][0];
					c++;
					verts[work3] = leftBarrierTops[1][0];
					c++;
					verts[work4] = leftBarrierBottoms[1][0];
					c++;
				}
				if( barrierRight )
				{
					work1 = c;
					work2 = c+1;
					work3 = c+2;
					work4 = c+3;
					flipCap = true;
					z = RoadUVs.setUV(z,uvs,skin_Barrier,false,skinRotate_Barrier, 0, 1);
					triC = RoadUVs.setTri(c,triC,tris,flipCap);
					verts[work1] = rightBarrierBottoms[0][0];
					c++;
					verts[work2] = rightBarrierTops[0][0];
					c++;
					verts[work3] = rightBarrierTops[1][0];
					c++;
					verts[work4] = rightBarrierBottoms[1][0];
					c++;
				}

				int endSegment = N-1;
				if( barrierLeft )
				{
					work1 = c;
					work2 = c+1;
					work3 = c+2;
					work4 = c+3;
					flipCap = true;
					z = RoadUVs.setUV(z,uvs,skin_Barrier,false,skinRotate_Barrier, 0, 1);
					triC = RoadUVs.setTri(c,triC,tris,flipCap);
					verts[work1] = leftBarrierBottoms[0][endSegment];
					c++;
					verts[work2] = leftBarrierTops[0][endSegment];
					c++;
					verts[work3] = leftBarrierTops[1][endSegment];
					c++;
					verts[work4] = leftBarrierBottoms[1][endSegment];
					c++;
				}
				if( barrierRight )
				{ 
					work1 = c;
					work2 = c+1;
					work3 = c+2;
					work4 = c+3;
					flipCap = false;
					z = RoadUVs.setUV(z,uvs,skin_Barrier,false,skinRotate_Barrier, 0, 1);
					triC = RoadUVs.setTri(c,triC,tris,flipCap);
					verts[work1] = rightBarrierBottoms[0][endSegment];
					c++;
					verts[work2] = rightBarrierTops[0][endSegment];
					c++;
					verts[work3] = rightBarrierTops[1][endSegment];
					c++;
					verts[work4] = rightBarrierBottoms[1][endSegment];
					c++;
				}

			}

			newMesh.vertices = verts;
            newMesh.triangles = tris;
            newMesh.uv = uvs;

			NormalSolver.RecalculateNormals(newMesh, 60f);

			// A MeshCollider and a MeshFilter are added on the first build, and both are given the
			// same new mesh.
			if( GetComponent<MeshCollider>() == null )
			{
				gameObject.AddComponent<MeshCollider>();
			}
			GetComponent<MeshCollider>().sharedMesh = newMesh;
			if( GetComponent<MeshFilter>() == null )
			{
				gameObject.AddComponent<MeshFilter>();
			}
			GetComponent<MeshFilter>().mesh = newMesh;
			lastMesh = newMesh;
			lastNumFaces = numFaces;
			lastNumTris = numTris;
			lastNumVerts = numUVs;



			if( doLightmap ) updateLightmap();


			// Side trigger: a separate mesh built from the trigger row lists in the same
			// four-passes-per-side scheme as the barriers, plus start and end caps. Each enabled
			// side holds 16 * (N - 1) + 8 vertices, 136 for 9 spine points.
			if( useSideColliderLeft || useSideColliderRight )
			{
				Mesh triggerMesh = new Mesh();

				int colliderUVs = 0;
				int colliderTris = 0;
				if( useSideColliderLeft ) {
					colliderUVs += ((N-1) * 4 * 8 + 16)/2; // (N-1) rows, 4 verts per barrier quad, 8 barrier quads, +8 top and bottom caps
					colliderTris += ((N-1) * 2 * 3 * 8 + 24)/2; // (N-1) rows, 2 tris, 3 verts per tri, 8 quads, +12 for caps
				}
				if( useSideColliderRight ) {
					colliderUVs += ((N-1) * 4 * 8 + 16)/2; // (N-1) rows, 4 verts per barrier quad, 8 barrier quads, +8 top and bottom caps
					colliderTris += ((N-1) * 2 * 3 * 8 + 24)/2; // (N-1) rows, 2 tris, 3 verts per tri, 8 quads, +12 for caps
				}
				// The counters restart at zero because the trigger has its own arrays; uvs is
				// replaced by a fresh array after the road mesh has taken the old one.
				c = 0; z = 0; triC = 0;
				Vector3[] triggerVerts = new Vector3[colliderUVs];
				uvs = new Vector2[colliderUVs];
				int[] triggerTris = new int[colliderTris];
				// doColl picks which passes run: all eight with both sides, 0 to 3 for left only,
				// and 4 to 7 for right only.
				for( int build = 0; build < 8; build++ )
				{
					bool invertNormals = false;
					int workList = 0;
					int workList2 = 1;
					bool doColl = true;
					if( useSideColliderLeft && useSideColliderRight ) {
						doColl = true;
					} else if( useSideColliderLeft ) {
						doColl = (build < 4);
					} else {
						doColl = (build >= 4);
					}
					
					List<List<Vector3>> buildList = leftTriggerBottoms;
					List<List<Vector3>> buildList2 = leftTriggerBottoms;

					if( useSideColliderLeft ) {
						if( build == 0 ) buildList = leftTriggerBottoms;
						if( build == 0 ) buildList2 = leftTriggerBottoms;
						if( build == 0 ) invertNormals = false;
						if( build == 1 ) buildList = leftTriggerTops;
						if( build == 1 ) buildList2 = leftTriggerTops;
						if( build == 1 ) invertNormals = true;
						if( build == 2 ) buildList = leftTriggerBottoms;
						if( build == 2 ) buildList2 = leftTriggerTops;
						if( build == 2 ) invertNormals = true;
						if( build == 2 ) workList2 = 0;
						if( build == 3 ) buildList = leftTriggerBottoms;
						if( build == 3 ) buildList2 = leftTriggerTops;
						if( build == 3 ) invertNormals = false;
						if( build == 3 ) workList = 1;
					}
					if( useSideColliderRight ) {
						if( build == 4 ) buildList = rightTriggerBottoms;
						if( build == 4 ) buildList2 = rightTriggerBottoms;
						if( build == 4 ) invertNormals = true;
						if( build == 5 ) buildList = rightTriggerTops;
						if( build == 5 ) buildList2 = rightTriggerTops;
						if( build == 5 ) invertNormals = false;
						if( build == 6 ) buildList = rightTriggerTops;
						if( build == 6 ) buildList2 = rightTriggerBottoms;
						if( build == 6 ) invertNormals = true;
						if( build == 6 ) workList2 = 0;
						if( build == 7 ) buildList = rightTriggerBottoms;
						if( build == 7 ) buildList2 = rightTriggerTops;
						if( build == 7 ) invertNormals = true;
						if( build == 7 ) workList = 1;
					}
					if( doColl )
					{
						for( int i = 0; i < N-1; i++ )
						{
							int workr1 = c;
							int workr2 = c+1;
							int workr3 = c+2;
							int workr4 = c+3;
							triC = RoadUVs.setTri(c,triC,triggerTris,invertNormals);
							z = RoadUVs.setUV(z,uvs,skin_Trigger,false,skinRotate_Trigger, 0, 1);
							triggerVerts[workr1] = buildList[workList][i];
							c++;
							triggerVerts[workr2] = buildList2[workList2][i];
							c++;
							triggerVerts[workr3] = buildList2[workList2][i+1];
							c++;
							triggerVerts[workr4] = buildList[workList][i+1];
							c++;
						}
					}
				}
				// Build caps
				bool flipCap = false;
				int work1 = c;
				int work2 = c+1;
				int work3 = c+2;
				int work4 = c+3;
				if( useSideColliderLeft )
				{
					work1 = c;
					work2 = c+1;
					work3 = c+2;
					work4 = c+3;
					flipCap = false;
					z = RoadUVs.setUV(z,uvs,skin_Trigger,false,skinRotate_Trigger, 0, 1);
					triC = RoadUVs.setTri(c,triC,triggerTris,flipCap);
					triggerVerts[work1] = leftTriggerBottoms[0][0];
					c++;
					triggerVerts[work2] = leftTriggerTops[0][0];
					c++;
					triggerVerts[work3] = leftTriggerTops[1][0];
					c++;
					triggerVerts[work4] = leftTriggerBottoms[1][0];
					c++;
				}
				if( useSideColliderRight )
				{
					work1 = c;
					work2 = c+1;
					work3 = c+2;
					work4 = c+3;
					flipCap = true;
					z = RoadUVs.setUV(z,uvs,skin_Trigger,false,skinRotate_Trigger, 0, 1);
					triC = RoadUVs.setTri(c,triC,triggerTris,flipCap);
					triggerVerts[work1] = rightTriggerBottoms[0][0];
					c++;
					triggerVerts[work2] = rightTriggerTops[0][0];
					c++;
					triggerVerts[work3] = rightTriggerTops[1][0];
					c++;
					triggerVerts[work4] = rightTriggerBottoms[1][0];
					c++;
				}

				int endSegment = N-1;
				if( useSideColliderLeft )
				{
					work1 = c;
					work2 = c+1;
					work3 = c+2;
					work4 = c+3;
					flipCap = true;
					z = RoadUVs.setUV(z,uvs,skin_Trigger,false,skinRotate_Trigger, 0, 1);
					triC = RoadUVs.setTri(c,triC,triggerTris,flipCap);
					triggerVerts[work1] = leftTriggerBottoms[0][endSegment];
					c++;
					triggerVerts[work2] = leftTriggerTops[0][endSegment];
					c++;
					triggerVerts[work3] = leftTriggerTops[1][endSegment];
					c++;
					triggerVerts[work4] = leftTriggerBottoms[1][endSegment];
					c++;
				}
				if( useSideColliderRight )
				{ 
					work1 = c;
					work2 = c+1;
					work3 = c+2;
					work4 = c+3;
					flipCap = false;
					z = RoadUVs.setUV(z,uvs,skin_Trigger,false,skinRotate_Trigger, 0, 1);
					triC = RoadUVs.setTri(c,triC,triggerTris,flipCap);
					triggerVerts[work1] = rightTriggerBottoms[0][endSegment];
					c++;
					triggerVerts[work2] = rightTriggerTops[0][endSegment];
					c++;
					triggerVerts[work3] = rightTriggerTops[1][endSegment];
					c++;
					triggerVerts[work4] = rightTriggerBottoms[1][endSegment];
					c++;
				}
				triggerMesh.vertices = triggerVerts;
				triggerMesh.triangles = triggerTris;
				triggerMesh.name = "trig_ "+timestampTotalSeconds;
				triggerMesh.uv = uvs;
				triggerMesh.RecalculateBounds();
				triggerMesh.RecalculateNormals();

				if( triggerObject == null ) {
					triggerObject = new GameObject("road_trigger");
				}
				MeshFilter triggerMeshFilter = triggerObject.GetComponent<MeshFilter>();
				if( triggerMeshFilter == null ) {
					triggerMeshFilter = triggerObject.AddComponent<MeshFilter>();
				}
				// The filter's previous mesh is destroyed unless it is the road mesh itself.
				if( triggerMeshFilter.sharedMesh != null && triggerMeshFilter.sharedMesh != lastMesh ) {
					DestroyImmediate(triggerMeshFilter.sharedMesh);
				}
				triggerMeshFilter.mesh = triggerMesh;

				MeshCollider triggerMeshCollider = triggerObject.GetComponent<MeshCollider>();


				if( triggerMeshCollider == null ) {
					triggerMeshCollider = triggerObject.AddComponent<MeshCollider>();
				}
				triggerMeshCollider.sharedMesh = triggerMesh;

				if( inheritLayerFromParent )
				{
					triggerObject.layer = gameObject.layer;
				}
				else
				{
					triggerObject.layer = (1<<sideColliderLayer);
				}

				if( inheritTagFromParent )
				{
					triggerObject.tag = gameObject.tag;
				}
				else
				{
					triggerObject.tag = sideColliderTag;
				}

				// The trigger's collider follows sideColliederTrigger, and its renderer is shown
				// only when renderSideCollider is set.
				triggerObject.GetComponent<Collider>().isTrigger = sideColliederTrigger;
				triggerObject.transform.localScale = sideColliderScale;

				MeshRenderer triggerMeshRenderer = triggerObject.GetComponent<MeshRenderer>();
				if( triggerMeshRenderer == null ) {
					triggerMeshRenderer = triggerObject.AddComponent<MeshRenderer>();
				}
				triggerMeshRenderer.enabled = renderSideCollider;

				// Parented to the road and placed at its position and rotation, so the trigger
				// points line up with the road mesh.
				triggerObject.transform.parent = transform;
				triggerObject.transform.position = transform.position;
				triggerObject.transform.rotation = transform.rotation;

				// Reads this object's Renderer, so the road needs one whenever a side collider is
				// enabled.
				triggerObject.GetComponent<Renderer>().sharedMaterial = GetComponent<Renderer>().sharedMaterial;
			}
			else
			{
				// With side colliders off, the trigger object is destroyed unless it refers to
				// this road's own GameObject.
				if( triggerObject != null && triggerObject != this.gameObject ) {
					DestroyImmediate(triggerObject);
				}
			}


		}

		/// <summary>
		/// Band type codes. Their order matters: doSideStrip stacks bands with &gt;= and &gt;
		/// tests, so codes from TYPE_TUNNEL_INNER_6 up pass the centre, lane and sidewalk tests and
		/// skip ground. Renumbering them changes geometry. TYPE_CENTER_0 takes the default value 0.
		/// </summary>
		private static int TYPE_CENTER_0;
		/// <summary>
		/// Static, so every MCRoad shares it; updateSides sets it to 0, 1, 2 or 3 immediately
		/// before each TYPE_TUNNEL_MID_10 call.
		/// </summary>
		public static int tunnelBeamCorner;
		private static int TYPE_GROUNDSEAM_1 = 1;
		private static int TYPE_SPLITMIDDLE_2 = 2;
		private static int TYPE_LANE_3 = 3;
		private static int TYPE_SIDEWALK_4 = 4;
		private static int TYPE_GROUND_5 = 5;
		public static int TYPE_TUNNEL_INNER_6 = 6;
		public static int TYPE_TUNNEL_OUTER_7 = 7;
		public static int TYPE_TUNNELRING_INNER_8 = 8;
		public static int TYPE_TUNNELRING_OUTER_9 = 9;
		public static int TYPE_TUNNEL_MID_10 = 10;
		public static int TYPE_TRIGGER_BOTTOM_11 = 11;
		public static int TYPE_TRIGGER_TOP_12 = 12;
		public static int TYPE_BARRIER_BOTTOMS_14 = 14;
		public static int TYPE_BARRIER_TOPS_15 = 15;
		public static int TYPE_POST_BOTTOM_16 = 16;
		public static int TYPE_POST_TOP_18 = 18;
		public static int TYPE_SUPPORTS_BOTTOM_20 = 20;
		public static int TYPE_SUPPORTS_TOP_22 = 22;
		public static int TYPE_LIGHTS_SIDE_24 = 24;
	}
}
