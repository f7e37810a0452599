using System;
using System.Xml;
using Microsoft.Xna.Framework;
using TeltaNex.Core;
using TeltaNex.Util;

namespace TeltaNex
{
/// <T><!-- ===================================================================== -->
/// <!-- CLASS : Transform3D -->
/// <!-- ===================================================================== --></T>
public class Transform3D
{
#region Member Variables
	//===========================================================
	// <T>Called when the moveTo method has finished.</T>
	//===========================================================
	public delegate void MoveToCompleteCallbackType(	);
	/// <summary>
	/// Cleared before it is invoked, so each moveTo fires its callback at most once.
	/// </summary>
	MoveToCompleteCallbackType	iMoveToCompleteCB;

	//===========================================================
	// <T>The position in 3D space.</T>
	//===========================================================
	Vector3 iPosition = new Vector3(0.0f, 0.0f, 0.0f);

	//===========================================================
	// <T>Indicates whether the translation needs refreshing or not.</T>
	//===========================================================
	bool iTranslationRefresh = true;

	//===========================================================
	// <T>The translation matrix.</T>
	//===========================================================
	Matrix iTranslationMatrix = new Matrix();

	//===========================================================
	// <T>The position being moved to.</T>
	//===========================================================
	Vector3 iMoveToPos = new Vector3();

	//===========================================================
	// <T>The initial position for the transition.</T>
	//===========================================================
	Vector3 iInitialTransitionPos = new Vector3();

	//===========================================================
	// <T>The running move, cancelled when a new move starts.</T>
	//===========================================================
	ValueModifier iMoveModifier;


	//===========================================================
	// <T>Represents a quaternion for rotation.</T>
	//===========================================================
	Quaternion iRotationQuat = new Quaternion();

	//===========================================================
	// <T>Represents a rotation within 3D space.</T>
	//===========================================================
	Matrix iRotationMatrix = new Matrix();

	//===========================================================
	// <T>Used to check if the rotation matrix should be refreshed.			</T>
	//===========================================================
	bool iRotationRefresh = true;

	//===========================================================
	// <T>The temporary adjustment matrix.  Used as a utility when
	//	building new rotations.								   </T>
	//===========================================================
	Matrix	iTempAdjustmentMatrix = new Matrix();


	//===========================================================
	// <T>The scale.  All components are 1 by default.</T>
	//===========================================================
	Vector3 iScale = new Vector3(1.0f, 1.0f, 1.0f);

	//===========================================================
	// <T>Used when modifying the base scale. </T>
	//===========================================================
	Vector3 iScaleModifier = new Vector3(1.0f, 1.0f, 1.0f);

	//===========================================================
	// <T>Indicates whether or not the scale matrix should be refreshed.</T>
	//===========================================================
	bool iScaleRefresh = true;

	//===========================================================
	// <T>The scale matrix.</T>
	//===========================================================
	Matrix iScaleMatrix = new Matrix();


	//===========================================================
	// <T>Indicates whether or not the transform matrix should be refreshed.</T>
	//===========================================================
	bool iTransformRefresh = true;

	//===========================================================
	// <T>The transform matrix.  Passed off to the graphics device directly.</T>
	//===========================================================
	Matrix iTransformMatrix;
#endregion

#region Accessors and Setters
	//===========================================================
	// <T>The position.</T>
	//
	// @version 1.0
	//===========================================================
	public Vector3 Position
	{
		get { return iPosition; }
		set 
		{ 
			// Setting position flags both the translation and the combined matrix as stale. Those
			// are rebuilt only when read.
			iPosition = value; 
			iTranslationRefresh = true; 
			iTransformRefresh = true; 
		}
	}
#endregion

#region Accessors and Setters
	//===========================================================
	// <T>Returns the translation matrix.</T>
	//
	// @version 1.0
	//===========================================================
	public Matrix TranslationMatrix
	{
		get 
		{ 
			if (iTranslationRefresh) 
			{ 
				iTranslationMatrix = Matrix.CreateTranslation(Position); 
				iTranslationRefresh = false; 
			}
			return iTranslationMatrix;
		}
	}
#endregion

	//===========================================================
	// <T>Moves to a target position over a specified amount of time.</T>
	//
	// @param aTargetPos The target position.
	// @param aTransitionTime The transition time in seconds.
	// @param aInterpolationType The type of interpolation to use.
	// @param aCallback The callback to execute when the transition is complete.
	// @version 1.0
	//===========================================================
	public void moveTo(Vector3 aTargetPos, 
						float aTransitionTime,
						ValueModifier.InterpolationStyleType aInterpolationType, 
						MoveToCompleteCallbackType aCallback = null)
	{
		if (iMoveModifier != null)
		{
			iMoveModifier.cancel();
		}
		iMoveToPos = aTargetPos;
		iMoveToCompleteCB = aCallback;
		// The start point is captured now. The modifier's 0 to 1 value interpolates from here to
		// the target, and later Position changes do not move the start.
		iInitialTransitionPos = Position;

		// The modifier is kept so that a later moveTo cancels it; only the newest move drives
		// the position.
		iMoveModifier = new ValueModifier(0.0f, 
														1.0f, 
														aTransitionTime, 
														MoveToCallback);

		iMoveModifier.InterpolationStyle = aInterpolationType;
	}

	//===========================================================
	// <T>The move to callback.</T>
	//
	// @param aValue The value.
	// @version 1.0
	//===========================================================
	private void MoveToCallback(float aValue)
	{	
		// Linear blend. For example, start (0,0,0), target (10,0,0) and value 0.3 give (3,0,0).
		// Eased styles reshape the value, not this formula.
		Position = iInitialTransitionPos + 
									((iMoveToPos - iInitialTransitionPos) * aValue);

		// On completion the position snaps exactly to the target. The callback is taken and
		// cleared before it runs, so a moveTo started inside it keeps its own callback.
		if (aValue >= 1.0f)
		{
			MoveToCompleteCallbackType curCB = iMoveToCompleteCB;
			iMoveToCompleteCB = null;
			Position = iMoveToPos;

			if (curCB != null)
			{
				curCB();
			}
		}
	}

#region Accessors and Setters
	//===========================================================
	// <T>The rotation quaternion.</T>
	//
	// @version 1.0
	//===========================================================
		Quaternion RotationQuat
		{
			get{ return iRotationQuat;}
			set
			{ 
				// An equal quaternion returns early so the cached matrices are not rebuilt.
				if (iRotationQuat == value)
				{ return; }

				iRotationQuat = value; 
				// A NaN X is replaced before Normalize. Normalizing a zero-length quaternion gives
				// NaN, so it becomes the identity, the rotation a zero quaternion draws with.
				if (float.IsNaN(iRotationQuat.X))
				{
					iRotationQuat.X = 0.0f;
				}

				iRotationQuat.Normalize();
				if (float.IsNaN(iRotationQuat.X))
				{
					iRotationQuat = Quaternion.Identity;
				}

				iRotationRefresh = true;
				iTransformRefresh = true;
			}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>The rotation matrix.</T>
	//
	// @version 1.0
	//===========================================================
		public Matrix RotationMatrix
		{
			get
			{
				if (iRotationRefresh)
				{
					iRotationMatrix = Matrix.CreateFromQuaternion(RotationQuat);
					iRotationRefresh = false;
				}

				return iRotationMatrix;
			}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>Gets the 'forward' vector of the matrix. </T>
	//
	// @version 1.0
	//===========================================================
		public Vector3 Forward
		{
			get{ return RotationMatrix.Forward;}
		}
	#endregion

	//===========================================================
	// <T>Sets the rotation of the object.</T>
	//
	// @param aAxis The axis to rotate on.
	// @param aAngle The angle to rotate around.  Should be in radians.
	// @version 1.0
	//===========================================================
	public void setRotation(Vector3 aAxis, float aAngle)
	{
		setRotation(Matrix.CreateFromAxisAngle(aAxis, aAngle));
	}

	//===========================================================
	// <T>Sets the rotation of the transformable.</T>
	//
	// @param aRotationMatrix The value you wish to set it to.
	// @version 1.0
	//===========================================================
	public void setRotation(Matrix aRotationMatrix)
	{
		RotationQuat = Quaternion.CreateFromRotationMatrix(aRotationMatrix);
	}

	//===========================================================
	// <T>Rotates the object around any axis.</T>
	//
	// @param aAxis The axis to rotate around.  If you are rotating on the x axis, this would be "Vector3.Right".
	// @param aAngle The angle to rotate.  This should be in radians.  
	// @version 1.0
	//===========================================================
	public void rotateOnAxis(Vector3 aAxis, float aAngle)
	{
		//Create the new adjustment matrix
		Matrix newAdj = Matrix.CreateFromAxisAngle(aAxis, aAngle);

		//Create the matrix to adjust
		Matrix adjustMe = Matrix.CreateFromQuaternion(RotationQuat);

		// In XNA's row-vector order this applies the current rotation first, then the new axis
		// rotation in world space.
		Matrix rotMat = adjustMe * newAdj;

		RotationQuat = Quaternion.CreateFromRotationMatrix(rotMat);
	}

	//===========================================================
	// <T>Looks at a position in world space.</T>
	//
	// @param aLookAt A position to look at.
	// @version 1.0
	//===========================================================
	public void lookAt(Vector3 aLookAt)
	{
		try
		{
			// When the target equals the position the direction would be zero and Normalize would
			// give NaN, so nothing changes.
			if (Position == aLookAt) { return; }

			Vector3 lookDir = aLookAt - Position;
			lookDir.Normalize();

			Vector3 curDir = RotationMatrix.Forward;
			curDir.Normalize();

			// Builds a matrix that turns the current forward onto the look direction. Any
			// exception from here is swallowed, so a failed lookAt leaves the rotation unchanged.
			Util.Math.createVectorToVectorMatrix(lookDir, curDir, ref iTempAdjustmentMatrix);

			Matrix rotMat = RotationMatrix * iTempAdjustmentMatrix;

			RotationQuat = Quaternion.CreateFromRotationMatrix(rotMat);
		}
		catch (Exception)
		{ }
	}

	#region Accessors and Setters
	//===========================================================
	// <T>The scale.</T>
	//
	// @version 1.0
	//===========================================================
		public Vector3 Scale
		{
			get{ return iScale;}
			set
			{
				iScale = value;
				iScaleRefresh = true;
				iTransformRefresh = true;
			}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>An additional scale modifier.</T>
	//
	// @version 1.0
	//===========================================================
		public Vector3 ScaleModifier
		{
			get{ return iScaleModifier;}
			set
			{
				iScaleModifier = value;
				iScaleRefresh = true;
				iTransformRefresh = true;
			}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>The scale matrix.</T>
	//
	// @version 1.0
	//===========================================================
		public Matrix ScaleMatrix
		{
			get
			{
				if (iScaleRefresh)
				{
					// The effective scale is the component-wise product. For example, Scale
					// (2,2,2) with modifier (1,0.5,1) gives (2,1,2).
					iScaleMatrix = Matrix.CreateScale(Scale * ScaleModifier);
					iScaleRefresh = false;
				}

				return iScaleMatrix;
			}
		}
	#endregion

	#region Accessors and Setters
	//===========================================================
	// <T>The transformation matrix.</T>
	//
	// @version 1.0
	//===========================================================
		public Matrix TransformMatrix
		{
			get
			{
				if (iTransformRefresh)
				{
					// The order is scale, then rotate, then translate, as XNA row vectors require.
					// The getters each rebuild their own stale cache.
					iTransformMatrix = ScaleMatrix * 
											RotationMatrix * 
												TranslationMatrix;
					iTransformRefresh = false;
				}

				return iTransformMatrix;
			}
		}
	#endregion

	
	//===========================================================
	// <T>Updates the object.</T>
	//
	// @version 1.0
	//===========================================================
	public void update()
	{
	}

	#region Writing and Reading
	//===========================================================
	// <T>Writes the relevant settings to an xml file using an xml writer.</T>
	//
	// @param aWriter The xml text writer to use when writing.
	// @see Saving/Loading
	// @version 1.0	
	//===========================================================
	public void writeSettings(XmlTextWriter aWriter)
	{
		aWriter.WriteStartElement("Transform3DData");

		Xml.writeAttribute("Position", Position, aWriter);
		// RotationQuat is private, so this is the only way rotation reaches the file besides the
		// rotate methods.
		Xml.writeAttribute("Rotation", RotationQuat, aWriter);
		Xml.writeAttribute("Scale", Scale, aWriter);

		aWriter.WriteEndElement();
	}

	//===========================================================
	// <T>Reads settings from an xml file using an xml text reader.  Expects that
	//the reader is already pointing at a file.</T>
	//
	// @param aReader The xml reader to use to read an xml file.
	// @see Saving/Loading
	// @version 1.0	
	//===========================================================
	public void readSettings(XmlTextReader aReader)
	{
		if (aReader.Name.ToUpperInvariant() != "TRANSFORM3DDATA")
			{ throw new Exception("Read error");}

		aReader.Read();
		aReader.MoveToContent();

		// Exactly three child nodes are read and matched by name in any order. An unknown name is
		// skipped but still counts toward the three.
		for (int i = 0; i < 3; i++)
		{
			string curName = aReader.Name.ToUpperInvariant();
			if (curName == "POSITION")
			{
				Vector3 pos = new Vector3(); Utils.read(aReader, ref pos);
				Position = pos;
			}
			else if (curName == "ROTATION")
			{
				Quaternion rot = new Quaternion(); Utils.read(aReader, ref rot);
				RotationQuat = rot;
			}
			else if (curName == "SCALE")
			{
				Vector3 scale = new Vector3(); Utils.read(aReader, ref scale);
				Scale = scale;
			}

			aReader.Read();
			aReader.MoveToContent();
		}

		//read in end element
		aReader.Read();
		aReader.MoveToContent();
	}
	#endregion

}
}
