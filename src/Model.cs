using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.IO;

namespace EvolveProjection{
/// <summary>
/// Loads an .x mesh with its materials and textures and draws it one attribute subset at a time.
/// Every Direct3D resource here belongs to `device`, so a second device needs a Clone, not this
/// instance.
/// </summary>
public class Model {

	public Mesh mesh = null;
	public ExtendedMaterial[] extendedMaterials = null;
	public int[] adjacency = null;
	public Device device = null;
	public Texture[] textures = null;
	public Material[] materials = null;
	public String[] textureFiles = null;
	private bool ownsTextures;
    
	// Filename of the loaded mesh.
	public string meshfilename = null;

	public Model(string filename, Device dev)
	{
		if(!File.Exists(filename))
			throw new Exception("Model::Constructor - File " + filename + " not found.");

		this.device = dev;
		// Order matters: loadMesh sets meshfilename and extendedMaterials, and loadTextures
		// resolves texture paths against the mesh's folder and throws if the materials are null.
		this.loadMesh(filename);
		this.loadTextures();
	}

	/// <summary>
	/// Used only by Clone, which fills every field itself.
	/// </summary>
	private Model()
	{
	}

	private void loadMesh(string filename)
	{
		this.meshfilename = filename;
		// Load the mesh.
		mesh = Mesh.FromFile(filename, MeshFlags.ManagedVertexBuffer 
			| MeshFlags.Managed, device, out extendedMaterials);

		// Generate adjacency.
		adjacency = new int[mesh.NumberFaces * 3];
		// Three entries per face, one per edge. Vertices closer than the epsilon count as the same
		// point.
		mesh.GenerateAdjacency(0.000001f, adjacency);

		// Optimize the mesh.
		mesh.OptimizeInPlace(MeshFlags.OptimizeVertexCache, adjacency);
		// The first pass reorders faces, so the adjacency is rebuilt to match the new face order
		// before the strip reorder uses it.
		mesh.GenerateAdjacency(0.000001f, adjacency);
		mesh.OptimizeInPlace(MeshFlags.OptimizeStripeReorder, adjacency);

	}

	public Model Clone(Device dev)
	{
		Model clone = new Model();

		clone.device = dev;
		// Same options and vertex format, but created on dev.
		clone.mesh = this.mesh.Clone(this.mesh.Options.Value, this.mesh.VertexFormat, dev);

		// Store material/cache data.
		clone.extendedMaterials = this.extendedMaterials;
		// The extendedMaterials array is shared with the source, not copied. Adjacency is rebuilt
		// for the cloned mesh, and textures are then loaded again for dev.
		clone.adjacency = new int[clone.mesh.NumberFaces * 3];
		clone.mesh.GenerateAdjacency(0.000001f, clone.adjacency);

		// Record the name of the original mesh.
		clone.meshfilename = this.meshfilename;

		// Load textures.
		clone.loadTextures();

		// Return cloned mesh.
		return clone;
	}

	    /// <summary>
	    /// Slot i of textures, materials and textureFiles belongs to material i, which Draw uses as
	    /// attribute id i. A single material without a texture leaves all three null, so Draw takes
	    /// its untextured path. Example: if materials 0 and 2 name the same file, it is loaded once
	    /// and slot 2 refers to the texture in slot 0.
	    /// </summary>
	    private void loadTextures()
        {
 
            if( this.extendedMaterials == null )
                throw new Exception("Model::loadTextures - Extended materials were null.");
            //This method just loads any textures in the mesh.
            if(this.extendedMaterials.Length > 1 || (this.extendedMaterials.Length == 1 && this.extendedMaterials[0].TextureFilename != null) )
            {//found textures or multiple materials, they have to be loaded.
                ownsTextures = true;
                this.textures = new Texture[this.extendedMaterials.Length];
                this.materials = new Material[this.extendedMaterials.Length];
                this.textureFiles = new String[this.extendedMaterials.Length];

                for( int i = 0; i < this.extendedMaterials.Length; i++ )
                {
                    // Material is a struct, so changing Ambient below leaves extendedMaterials
                    // unchanged.
                    this.materials[i] = extendedMaterials[i].Material3D;
                    // Ambient light then tints each surface with its own diffuse colour.
                    this.materials[i].Ambient = this.materials[i].Diffuse;
                    if( this.extendedMaterials[i].TextureFilename != null )
                    {
                        // Create texture filename.
                        string texFilename = Path.Combine(
                            Path.GetDirectoryName(this.meshfilename),
                            this.extendedMaterials[i].TextureFilename);
                        // Store texture file name.
                        this.textureFiles[i] = texFilename;

                        // Check textures for duplicates.
                        bool duplicateFound = false;
                        // Untextured materials leave a null name, so they never match.
                        for(int j=0; j < i; j++)
                        {
                            // Check if the file name matches with any loaded textures.
                            if( texFilename == this.textureFiles[j] )
                            {
                                // Duplicate found.
                                duplicateFound = true;
                                // Just point the pointer to the existing texture.
                                this.textures[i] = this.textures[j];
                                // Leave from the loop.
                                break;
                            }
                        }

                        // Skip loading if we have a duplicate.
                        if( duplicateFound )
                            continue;

                        // Check if file exists.
                        if(!File.Exists(texFilename))
                        {
                            // A missing texture file only warns. The slot stays null, and that
                            // subset is drawn without setting a texture of its own.
                            MessageBox.Show("Model::loadTextures - Error, texture file: " + texFilename + " not found.");
                            this.textures[i] = null;
                        }
                        else
                        {
                            // Load the texture with mipmaps/hardware interpolation etc. See documentation of TextureLoader.
                            this.textures[i] = TextureLoader.FromFile(device, texFilename);
                        }
                    }
                }
            }
        }
        
	

		/// <summary>
		/// When textures is non-null, textures and materials need at least NumberAttributes
		/// entries.
		/// </summary>
		public void Draw()
		{

			// Check if the mesh was loaded properly.
			if(this.mesh == null)
				return;

			// Check if the textures failed to load.
			if(this.textures == null || this.textures.Length == 0)
			{
				//Draw all without texturing.
				for( int i = 0; i < mesh.NumberAttributes; i++ )
				{
					mesh.DrawSubset(i);
				}
				return;
			}

			for( int i = 0; i < mesh.NumberAttributes; i++ )
			{
				// Set texture if we have one.
				if( this.textures[i] != null )
					device.SetTexture(0, this.textures[i]);
				// Set current material.
				device.Material = this.materials[i];
				// Draw subset.
				mesh.DrawSubset(i);
			}

			// Unbinds the texture so later draws on this device don't pick up this model's last
			// one.
			device.SetTexture(0, null);
		}

		/// <summary>
		/// A null effect falls back to the fixed-function Draw.
		/// </summary>
		public void Draw(Effect effect)
		{
			if( effect == null )
			{
				Draw();
				return;
			}
			// Check if the mesh was loaded properly.
			if(this.mesh == null)
				return;

			// Check if the textures failed to load.
			if(this.textures == null || this.textures.Length==0)
			{
				//Draw all without texturing.
				for( int i = 0; i < mesh.NumberAttributes; i++ )
				{
					// Only pass 0 of the current technique is used, opened and closed once per
					// subset.
					effect.Begin(0);
					effect.BeginPass(0);
					mesh.DrawSubset(i);
					effect.EndPass();
					effect.End();

				}
				return;
			}

			for( int i = 0; i < mesh.NumberAttributes; i++ )
			{
				// Begin effect.
				effect.Begin(0);
				effect.BeginPass(0);
				// Set texture if we have one.
				if( this.textures[i] != null )
					device.SetTexture(0, this.textures[i]);
				// Set current material.
				device.Material = this.materials[i];
				// Draw subset.
				mesh.DrawSubset(i);

				effect.EndPass();
				effect.End();
			}
			device.SetTexture(0, null);
		}

        /// <summary>
        /// Calling this again is harmless, because the fields are nulled. extendedMaterials and
        /// adjacency are kept.
        /// </summary>
        public void Dispose()
        {
            //Destroy used resources.
            if (this.mesh != null )
                this.mesh.Dispose();
           
            if (this.textures != null)
                for (int i =0; i < this.textures.Length; i++)
                    if (this.textures[i] != null && !this.textures[i].Disposed)
                        this.textures[i].Dispose();
          
            // Null all values.
            this.mesh = null;
            this.textures = null;
            this.materials = null;
            this.textureFiles = null;
        }

	};
};
