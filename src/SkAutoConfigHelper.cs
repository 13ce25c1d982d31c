/*
 * Writes a pattern configuration into the first SkAnimalPatternManager found in the scene,
 * triggered from this component's context menu. AutoConfigureSystem runs three steps in order:
 * texture import settings, materials, and the pattern manager. It records success in configStatus
 * only when all three return true, and it catches any exception and stores that exception's
 * message there instead. Most helper methods have empty bodies, and the texture and material steps
 * only log a warning and return false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// SkAutoConfigHelper - 自动配置助手
/// 
/// 自动配置材质和纹理关联
/// </summary>
public class SkAutoConfigHelper : MonoBehaviour
{
    /// <summary>
    /// Visible in the Inspector, so the outcome of the last context menu run can be read without
    /// opening the console.
    /// </summary>
    [Header("配置状态")]
    public string configStatus = "未配置";
    
    /// <summary>
    /// 自动配置材质和纹理
    /// </summary>
    [ContextMenu("自动配置材质和纹理")]
    public void AutoConfigureSystem()
    {
        Debug.Log("开始自动配置材质和纹理关联...");
        
        try
        {
            // 1. 配置纹理导入设置
            bool textureSuccess = ConfigureTextureImportSettings();
            
            // 2. 配置材质
            bool materialSuccess = ConfigureMaterials();
            
            // 3. 配置图案管理器
            bool managerSuccess = ConfigurePatternManager();
            
            // Every step has already run before this check, even after an earlier one returned
            // false. ConfigurePatternManager can therefore change the manager even when the
            // overall status ends up as failure.
            if (textureSuccess && materialSuccess && managerSuccess)
            {
                configStatus = "配置成功";
                Debug.Log("✓ 自动配置完成！纹理导入设置、材质和纹理已正确关联");
            }
            else
            {
                configStatus = "配置失败";
                Debug.LogError("✗ 自动配置失败，请检查文件是否存在");
            }
        }
        catch (System.Exception e)
        {
            // Only the exception message goes into configStatus, while the full exception text
            // goes to the log.
            configStatus = "配置错误: " + e.Message;
            Debug.LogError($"配置过程中发生错误: {e}");
        }
    }
    
    /// <summary>
    /// 配置所有纹理的导入设置
    /// </summary>
    private bool ConfigureTextureImportSettings()
    {
        // 在运行时无法修改纹理导入设置
        Debug.LogWarning("纹理导入设置配置仅在编辑器中可用");
        return false;
    }
    
    /// <summary>
    /// 配置材质透明处理模式（运行时不执行任何操作）
    /// </summary>
    private void ConfigureMaterialTransparencyMode(Material material, string materialName)
    {
    }
    
    /// <summary>
    /// 验证材质透明度配置（运行时不执行任何操作）
    /// </summary>
    private void ValidateMaterialTransparency(Material material, string materialName)
    {
    }

    /// <summary>
    /// 验证并修复纹理赋值问题（运行时不执行任何操作）
    /// </summary>
    private void VerifyAndFixTextureAssignment(Material material, Texture2D expectedTexture, string materialName)
    {
    }
    
    /// <summary>
    /// 运行时验证材质透明度设置（不执行任何操作）
    /// </summary>
    private void RuntimeTestMaterialTransparency()
    {
    }

    /// <summary>
    /// 测试材质渲染设置（运行时不执行任何操作）
    /// </summary>
    private void TestMaterialRenderingSettings(Material material, string materialName)
    {
    }
    
    /// <summary>
    /// 优化图像清晰度（运行时不执行任何操作）
    /// </summary>
    private void OptimizeImageSharpness()
    {
    }
    
    /// <summary>
    /// 优化源纹理设置（运行时不执行任何操作）
    /// </summary>
    private void OptimizeSourceTextures()
    {
    }

    /// <summary>
    /// 转换为Blender工作流优化设置（运行时不执行任何操作）
    /// </summary>
    private void OptimizeBlenderSettings()
    {
    }



    /// <summary>
    /// 安全获取纹理格式信息
    /// </summary>
    private string GetTextureFormatSafe(Texture tex)
    {
        try
        {
            // A Texture2D reports its format name, and any other texture type reports its class
            // name.
            if (tex is Texture2D tex2D)
            {
                return tex2D.format.ToString();
            }
            return tex.GetType().Name;
        }
        catch
        {
            // Any exception, including the one raised for a null tex at GetType, falls back to
            // this fixed text.
            return "未知格式";
        }
    }

    /// <summary>
    /// 验证纹理透明度通道（运行时不执行任何操作）
    /// </summary>
    private void ValidateTextureTransparency()
    {
    }
    
    /// <summary>
    /// 配置材质
    /// </summary>
    private bool ConfigureMaterials()
    {
        // 在运行时无法保存材质修改
        Debug.LogWarning("材质配置仅在编辑器中可用");
        return false;
    }
    
    /// <summary>
    /// 配置动物图案管理器
    /// </summary>
    private bool ConfigurePatternManager()
    {
        // 查找场景中的管理器
        SkAnimalPatternManager patternManager = FindObjectOfType<SkAnimalPatternManager>();
        // Without a manager in the scene nothing is changed and this step reports failure.
        if (patternManager == null)
        {
            Debug.LogError("场景中找不到SkAnimalPatternManager组件！");
            return false;
        }
        
        // 纹理数组（5种图案）
        Texture2D[] redTextures = new Texture2D[5];
        Texture2D[] blueTextures = new Texture2D[5];
        
        // 图案名称
        string[] patternNames = { "斑马图案", "豹纹图案", "虎纹图案", "长颈鹿图案", "蛇纹图案" };
        
        // 创建图案配置数组
        List<SkAnimalPatternManager.AnimalPattern> patterns = new List<SkAnimalPatternManager.AnimalPattern>();
        // A pattern is added only where both arrays hold a texture at the same index, and its name
        // comes from patternNames at that index. Incomplete pairs are skipped, and the remaining
        // pairs keep their relative order.
        for (int i = 0; i < 5; i++)
        {
            if (redTextures[i] != null && blueTextures[i] != null)
            {
                patterns.Add(new SkAnimalPatternManager.AnimalPattern
                {
                    patternName = patternNames[i],
                    redTexture = redTextures[i],
                    blueTexture = blueTextures[i]
                });
                Debug.Log($"✓ 配置图案{i+1}：{patternNames[i]}");
            }
            else
            {
                // The warning names each slot by position as hong and lan followed by the 1-based
                // index, showing which side is missing.
                Debug.LogWarning($"图案{i+1}不完整：hong{i+1}={redTextures[i] != null}, lan{i+1}={blueTextures[i] != null}");
            }
        }
        
        if (patterns.Count == 0)
        {
            Debug.LogError("没有找到任何完整的图案对！请检查hong1-5.png和lan1-5.png文件。");
            return false;
        }
        
        // 设置管理器
        patternManager.animalPatterns = patterns.ToArray();
        // These fields are written directly without calling Initialize, so the materials keep
        // their current textures until the manager next applies a pattern.
        patternManager.currentPatternIndex = 0;
        
        // 设置材质引用
        Material redMaterial = null;
        Material blueMaterial = null;
        
        if (redMaterial != null && blueMaterial != null)
        {
            patternManager.redMaterial = redMaterial;
            patternManager.blueMaterial = blueMaterial;
            Debug.Log("✓ 材质引用已配置");
        }
        
        Debug.Log($"✓ 图案管理器配置完成 - 共{patterns.Count}种图案");
        // Returns true once the array has been assigned, whether or not the material references
        // were set.
        return true;
    }
}
