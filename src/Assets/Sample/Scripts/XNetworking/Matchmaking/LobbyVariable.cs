/*
 * Describes named lobby variables as typed requests. VarBase holds an upper-cased name, and VarInt
 * and VarBytes add an int or byte-array payload and report that data type. The sealed classes tag
 * each variable as a register, modify or search request through GetVarType. Register variables
 * also carry a visibility, search variables a comparison operator, and modify variables only a
 * name and a value. The string overloads convert their text to ASCII bytes and delegate to the
 * byte-array constructor.
 */
using System;
using System.Text;

namespace Rugs.XNet.Matchmaking.LobbyVariable
{
    public abstract class VarBase
    {
        /// <summary>
        /// This stays empty until SetName is called. Every constructor here calls SetName first.
        /// </summary>
        private string name = string.Empty;

        public void SetName(string n)
        {
            // Upper-casing makes names differ only by content, not by case: "score" and "Score"
            // both become "SCORE". A null argument throws a NullReferenceException here.
            name = n.ToUpper();
        }
        public string GetName()
        {
            return( name );
        }

        public abstract eVarDataType GetVarDataType();
        public abstract eVarType GetVarType();
    }

    public abstract class VarInt : VarBase
    {
        public int data = 0;

        public override eVarDataType GetVarDataType()
        {
            return( eVarDataType.kInt );
        }
    }

    public abstract class VarBytes : VarBase
    {
        /// <summary>
        /// This is null until a subclass constructor assigns it.
        /// </summary>
        public byte[] data = null;

        public override eVarDataType GetVarDataType()
        {
            return( eVarDataType.kBytes );
        }
    }

    public sealed class RegisterVarInt : VarInt 
    {
        public eVarVis vis = eVarVis.kNotApplicable;

        public RegisterVarInt(string varName, int value, eVarVis visibility)
        {
            SetName(varName);

            data = value;
            vis = visibility;
        }

        public override eVarType GetVarType()
        {
            return( eVarType.kRegister );
        }
    }

    public sealed class RegisterVarBytes : VarBytes 
    {
        public eVarVis vis = eVarVis.kNotApplicable;

        /// <summary>
        /// Encoding.ASCII turns each character outside ASCII into the byte for '?', and a null
        /// string throws an ArgumentNullException before the other constructor runs.
        /// </summary>
        public RegisterVarBytes(string varName, string value, eVarVis visibility) : this( varName, Encoding.ASCII.GetBytes( value ), visibility )
        {
        }

        public RegisterVarBytes(string varName, byte[] value, eVarVis visibility)
        {
            SetName(varName);

            // The array is kept by reference, so changing it later through the caller's reference
            // changes this variable's value.
            data = value;
            vis = visibility;
        }

        public override eVarType GetVarType()
        {
            return( eVarType.kRegister );
        }
    }

    public sealed class ModifyVarInt : VarInt 
    {
        public ModifyVarInt(string varName, int value)
        {
            SetName(varName);

            data = value;
        }
        public override eVarType GetVarType()
        {
            return( eVarType.kModify );
        }
    }

    public sealed class ModifyVarBytes : VarBytes 
    {
        /// <summary>
        /// Uses the same ASCII conversion as RegisterVarBytes, so characters outside ASCII are
        /// stored as '?'.
        /// </summary>
        public ModifyVarBytes(string varName, string value) : this( varName, Encoding.ASCII.GetBytes( value ) )
        {
        }

        public ModifyVarBytes(string varName, byte[] value)
        {
            SetName(varName);

            data = value;
        }

        public override eVarType GetVarType()
        {
            return( eVarType.kModify );
        }
    }

    public sealed class SearchVarInt : VarInt 
    {
        /// <summary>
        /// The kEqual default is always replaced by the constructor's searchOp.
        /// </summary>
        public eVarSearchOp op = eVarSearchOp.kEqual;

        public SearchVarInt(string varName, eVarSearchOp searchOp, int value)
        {
            SetName(varName);
            
            data = value;
            op = searchOp;
        }
        public override eVarType GetVarType()
        {
            return( eVarType.kSearch );
        }
    }

    public sealed class SearchVarBytes : VarBytes 
    {
        public eVarSearchOp op = eVarSearchOp.kEqual;

        /// <summary>
        /// The ASCII conversion here means a search for non-ASCII text matches the '?'-substituted
        /// bytes, not the original characters.
        /// </summary>
        public SearchVarBytes(string varName, eVarSearchOp searchOp, string value) : this( varName, searchOp, Encoding.ASCII.GetBytes( value ) )
        {
        }

        public SearchVarBytes(string varName, eVarSearchOp searchOp, byte[] value)
        {
            SetName(varName);
            
            data = value;
            op = searchOp;
        }

        public override eVarType GetVarType()
        {
            return( eVarType.kSearch );
        }
    }
}
